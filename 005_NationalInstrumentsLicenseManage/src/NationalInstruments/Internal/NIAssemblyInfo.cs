namespace NationalInstruments.Internal
{
    internal class NIAssemblyInfo
    {
        public const string Version = "26.0.0.0";
        public const string ReadableFileVersion = "26.5.0f721";
        public const string FileVersion = "26.5.0.49873";
        public const string ProductVersion = "2026 Q3";
        public const int FileBuildYear = 2026;
    }
}
