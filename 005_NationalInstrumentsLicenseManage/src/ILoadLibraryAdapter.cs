namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    /// <summary>
    /// A convenient abstraction over LoadLibrary and FreeLibrary imports.
    /// </summary>
    public interface ILoadLibraryAdapter
    {
        /// <summary>
        /// Loads the specified module into the address space of the calling process.
        /// The specified module may cause other modules to be loaded.
        /// </summary>
        /// <param name="libraryPath">
        /// The name of the module (either a .dll or .exe file). The name specified is
        /// the file name of the module and is not related to the name stored in the
        /// library module itself.
        /// </param>
        void LoadLibrary(string libraryPath);

        /// <summary>
        /// Frees the loaded dynamic-link library (DLL) module and, if necessary,
        /// decrements its reference count. When the reference count reaches zero,
        /// the module is unloaded from the address space of the calling process and
        /// the handle is no longer valid.
        /// </summary>
        void FreeLibrary();
    }
}
