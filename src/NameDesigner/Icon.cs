namespace NameDesigner
{
    // The icon bar's picture. Placeholder art, a plain square, until the real icon is drawn: '#' is
    // opaque, '.' is clear.
    internal static class Icon
    {
        public static readonly string[] Pixels =
        {
            "................",
            ".##############.",
            ".##############.",
            ".##############.",
            ".##############.",
            ".##############.",
            ".##############.",
            ".##############.",
            ".##############.",
            ".##############.",
            ".##############.",
            ".##############.",
            ".##############.",
            ".##############.",
            ".##############.",
            "................",
        };
    }
}
