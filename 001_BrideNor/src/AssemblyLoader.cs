/*
 * Loads an assembly by trying a fixed chain of strategies in turn. It tries the given file path,
 * then the calling instance's dependent directories, then the process-wide search directories,
 * then a resolving hook on the default load context, then Assembly.Load by full name and finally
 * by short name. The first strategy that yields an assembly wins. Each failed one appends its
 * error text, and if none succeeds the gathered text is logged and thrown in one Exception.
 * SearchPaths and the hook flag are static and shared by every caller, while DependentSearchPaths
 * belongs to one instance and is emptied on Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

namespace BrideNor
{
    class AssemblyLoader : AssemblyLoadContext, IDisposable
    {
        // It is used to search for assemblies in the specified search paths and load them into the memory
        // for code execution

        private static List<string> _searchPaths = new List<string>();
        /// <summary>
        /// Per-instance directories, tried before the shared SearchPaths; null once the instance
        /// has been disposed.
        /// </summary>
        private List<string> _dependentSearchPaths = null;
        /// <summary>
        /// Process-wide flag so the default context's Resolving handler is attached at most once,
        /// however many times LoadAssembly runs.
        /// </summary>
        private static bool _resolvingAttached = false;
        private static String GetAssemblyShortName(String assemblyName, String assemblyPath)
        {
            String shortAssemblyName;
            if (assemblyName.Length > 0)
            {
                shortAssemblyName = assemblyName.Split(',')[0];
            }
            else
            {
                // With an empty name, the file name after the last backslash is used without its
                // extension, so "C:\libs\Foo.Bar.dll" gives "Foo.Bar".
                shortAssemblyName = Path.GetFileNameWithoutExtension(assemblyPath.Split('\\').Last());

            }
            return shortAssemblyName;
        }
        /// <summary>
        /// Returns null instead of throwing. An empty path, a missing file or a LoadFrom failure is
        /// turned into errorString (the exception text plus a newline), and errorString is "" on
        /// success.
        /// </summary>
        private static Assembly _LoadAssemblyByPath(String assemblyName, String assemblyPath, out String errorString)
        {
            Assembly assmLoaded = null;
            try
            {
                if  (String.IsNullOrEmpty(assemblyPath))
                {
                     throw new ArgumentNullException("The assembly path cannot be null or empty");
                     
                }

                if (!File.Exists(assemblyPath))
                {
                     throw new FileNotFoundException("The assembly file does not exist", assemblyPath);
                     
                }

                assmLoaded = Assembly.LoadFrom(assemblyPath);
                errorString = "";
            }
            catch (Exception e)
            {

                errorString = e.ToString() + '\n';

            }
            return assmLoaded;
        }

        /// <summary>
        /// Loads by display name through Assembly.Load, with the same contract as
        /// _LoadAssemblyByPath: null plus error text on failure. A failed bind here can reach the
        /// Resolving handler attached in LoadAssembly.
        /// </summary>
        private static Assembly _LoadAssemblyByFQName(String assemblyName, out String errorString)
        {
            Assembly assmLoaded = null;
            try
            {
                assmLoaded = Assembly.Load(assemblyName);
                errorString = "";

            }
            catch (Exception e)
            {
                errorString = e.ToString() + '\n';

             }
            return assmLoaded;
        }


        /// <summary>
        /// Looks for "&lt;short name&gt;.dll" in each shared search directory in list order and
        /// returns the first one that loads. For example, with ["/opt/plugins", current dir] and
        /// short name "Foo" it tries "/opt/plugins/Foo.dll" first. Returns null if no directory
        /// yields an assembly.
        /// </summary>
        protected static Assembly _LoadAssemblyInSearchPaths(String assmName, String assmPath,out String errorString)
        {
            Assembly? loadedAssm = null;
            String shortAssemblyName = GetAssemblyShortName(assmName, assmPath);
            errorString = "";
            foreach(var searchPath in AssemblyLoader.SearchPaths)
            {
                String lookUpPath = Path.Combine(searchPath, shortAssemblyName + ".dll");
                if (File.Exists(lookUpPath))
                {
                    String innerErrorString = "";
                    loadedAssm = _LoadAssemblyByPath(assmName, lookUpPath, out innerErrorString);
                    if (loadedAssm != null)
                    {
                        return loadedAssm;                    }
                }
            }
            return loadedAssm;
        }

        /// <summary>
        /// Same search over this instance's DependentSearchPaths. The list must not be null, so
        /// this is meant to run before Dispose; afterwards the foreach throws and LoadAssembly's
        /// outer catch records it.
        /// </summary>
        protected  Assembly _LoadAssemblyInDependentSearchPaths(String assmName, String assmPath, out String errorString)
        {
            Assembly loadedAssm = null;
            String shortAssemblyName = GetAssemblyShortName(assmName, assmPath);
            errorString = "";
            foreach (var searchPath in DependentSearchPaths)
            {
                String lookUpPath = Path.Combine(searchPath, shortAssemblyName + ".dll");
                if (File.Exists(lookUpPath))
                {
                    String innerErrorString = "";
                    loadedAssm = _LoadAssemblyByPath(assmName, lookUpPath,out innerErrorString);
                    if (loadedAssm != null)
                    {
                        return loadedAssm;
                    }
                }
            }
            return loadedAssm;

        }

        /// <summary>
        /// Public entry point. assemblyLoaderInstance is optional and only enables the
        /// dependent-directory step. The method never returns null: it either returns an assembly
        /// or throws with all collected error text.
        /// </summary>
        public static Assembly LoadAssembly(String assemblyName, String assemblyPath, out String errorString, AssemblyLoader assemblyLoaderInstance = null)
        {
            Assembly assmLoaded = null;
            String errorStringInner = "";
            errorString = "";
            try
            {
                // The current directory is added to the shared list so that step 3 and the
                // Resolving handler also look there. The Contains check keeps repeated calls from
                // adding it twice.
                if (!AssemblyLoader.SearchPaths.Contains(Directory.GetCurrentDirectory()))
                {
                    AssemblyLoader.SearchPaths.Add(Directory.GetCurrentDirectory());
                }

                // Step 1: Try loading by path
                assmLoaded = _LoadAssemblyByPath(assemblyName, assemblyPath, out errorStringInner);
                if (assmLoaded != null)
                {
                    return assmLoaded;
                }
                else
                {
                    errorString = errorString + errorStringInner;
                }
                 // Step 2: Try loading from Dependent paths

                if(assemblyLoaderInstance!=null)
                {
                    errorStringInner = "";
                    assmLoaded=assemblyLoaderInstance._LoadAssemblyInDependentSearchPaths(assemblyName, assemblyPath,out errorStringInner);
                    if (assmLoaded != null)
                    {
                        return assmLoaded;
                    }   
                    else
                        {
                        errorString = errorString + errorStringInner;
                        }
                }

                // Step 3: Try loading by SearchPath
                errorStringInner = "";
                assmLoaded = _LoadAssemblyInSearchPaths(assemblyName, assemblyPath, out errorStringInner);
                if(assmLoaded!=null)
                {    return assmLoaded; }
                else 
                {    errorString = errorString + errorStringInner; }

                // Step 4 : Using resolving
                // DLLImportSearchPath , AssemblyDependencyResolver
                // Attached once; each later call would otherwise add another handler that runs on
                // every failed resolution.
                if (!_resolvingAttached)
                {
                    _resolvingAttached = true;
                    // The handler reads SearchPaths each time it runs, so directories added after
                    // it was attached are still searched. Returning null leaves the bind to fail
                    // as it otherwise would.
                    AssemblyLoadContext.Default.Resolving += (context, name) =>
                    {
                        foreach (var searchPath in AssemblyLoader.SearchPaths)
                        {
                            var resolver = new AssemblyDependencyResolver(searchPath);
                            var assemblyPath = resolver.ResolveAssemblyToPath(name);
                            if (assemblyPath != null)
                            {
                                return AssemblyLoadContext.Default.LoadFromAssemblyPath(assemblyPath);
                            }
                        }
                        return null;
                    };
                }
                // Step 5 : Load by FQ Name
                errorStringInner = "";
                // Steps 5 and 6 go through Assembly.Load, so a failed bind there can be satisfied
                // by the Resolving handler attached just above.
                assmLoaded = _LoadAssemblyByFQName(assemblyName, out errorStringInner);
                if(assmLoaded!=null)
                {
                    return assmLoaded;
                }
                else
                {
                    errorString = errorString + errorStringInner;
                }
 
                // Step 6 : Finally try loading by the short assembly name
                assmLoaded = Assembly.Load(GetAssemblyShortName(assemblyName, assemblyPath));


            }
            catch (Exception e)
            {
                // Any exception thrown outside the helpers ends the chain here and is added to the
                // error text. Examples are a failure in the short-name load of step 6, or a null
                // name reaching GetAssemblyShortName.
                errorString = errorString + e.ToString() + '\n';

            }
            // The gathered text is logged whether or not a later step produced an assembly.
            Logger.Instance.DebugInfo("Error loading assembly: " + errorString);
            if (assmLoaded == null)
                {
                throw new Exception("Error loading assembly: " + errorString);
                }

            else
                return assmLoaded;
        }
        /// <summary>
        /// Replacing the list through the setter changes what every later call, and the Resolving
        /// handler, will search.
        /// </summary>
        public static List<String> SearchPaths { get => _searchPaths; set => _searchPaths = value; }
   
        public List<String> DependentSearchPaths { get => _dependentSearchPaths; set => _dependentSearchPaths = value; }
        public  AssemblyLoader()
        {
            this._dependentSearchPaths = new List<String>();
        }
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Only the managed list is released. The finalizer path passes false and so does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && this._dependentSearchPaths!=null)
            {
                // Free managed resources
                this._dependentSearchPaths.Clear ();
                this._dependentSearchPaths = null;
            }
        }

        ~AssemblyLoader()
        {
            Dispose(disposing: false);
        }
    }
}
