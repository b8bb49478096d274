// Stand-in for the game's own classes that the mod reads (global namespace, as in the game's
// assembly): the chat flag, the players' name labels and the main menu's Create Session panel.
using TMPro;
using UnityEngine;

public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    public static T I { get; private set; }

    protected virtual void Awake() => I = (T)this;

    protected virtual void OnDestroy()
    {
        if (I == this) I = null;
    }
}

public sealed class TaskManager : MonoSingleton<TaskManager>
{
    // The chat input is open.
    public bool IsWriting;
}

public sealed class PlayerController : MonoBehaviour
{
    public TMP_Text PlayerNameText;
    public bool IsLocalPlayer;
}

public sealed class MainMenu : MonoSingleton<MainMenu>
{
    public GameObject CreateSessionPanel;
    public TMP_InputField SessionNameInput;
}
