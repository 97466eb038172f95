/*
 * Looks up a named virtual directory under the root of IIS site 1 through the metabase and prints
 * its physical path, and can also copy that path to the clipboard. Main checks the arguments and
 * then walks the root's children, matching names case-insensitively. For a plain web directory it
 * builds the path from the root's own path. The exit code tells a calling script whether the
 * lookup succeeded, found nothing or failed.
 */
using System;
using System.DirectoryServices;
using System.Windows.Forms;

namespace IisPathTools
{
    class IisVirtualDirectoryLocator
    {
        /// <summary>
        /// These values become the process exit code: 0 for a found path or the help text, 1 for no
        /// match, 2 for any exception.
        /// </summary>
        private enum ReturnValue
        {
            Success = 0,
            NotFound = 1,
            Error = 2
        }

        /// <summary>
        /// Clipboard.SetDataObject needs a single-threaded apartment, so the copy option depends on
        /// this attribute.
        /// </summary>
        [STAThread()]
        static int Main(string[] args)
        {
            try
            {
                // Showing help when there are no arguments also guards the args[0] reads below.
                if (args.Length == 0 ||
                    args[0] == "/?" ||
                    args[0] == "-?" ||
                    args[0] == "/help" ||
                    args[0] == "-help" ||
                    args[0] == "/h" ||
                    args[0] == "-h"
                    )
                {
                    Console.WriteLine("vdf - Virtual Directory Finder v1.0.3");
                    Console.WriteLine("Returns the physical path to a specified IIS virtual directory");
                    Console.WriteLine();
                    Console.WriteLine("vdf virtualDirectoryName [/C]");
                    Console.WriteLine();
                    Console.WriteLine("  virtualDirectoryName  Specifies the name of the virtual directory to find.");
                    Console.WriteLine("  /C                    If specified, copies the path found to the clipboard.");

                    return (int)ReturnValue.Success;
                }

                Console.Out.WriteLine();

                // Only the root of site 1 is searched, so a directory on any other site is
                // reported as not found. A failed bind surfaces as an exception, which the catch
                // below turns into exit code 2.
                DirectoryEntry de = new DirectoryEntry("IIS://localhost/W3SVC/1/Root");

                string vdName = args[0].ToLower();
                string vdPhysicalPath = null, vdActualName = null;
                bool vdFound = false;

                foreach(DirectoryEntry vd in de.Children)
                {
                    // Directory name comparison is case-insensitive
                    if ( vd.Name.ToLower() == vdName)
                    {
                        // An IIsWebDirectory entry has no path of its own, so the path is the
                        // root's path plus the entry name. For example, C:\inetpub\wwwroot and
                        // Images give C:\inetpub\wwwroot\Images.
                        if (vd.Properties["KeyType"].Value.ToString() == "IIsWebDirectory")
                        {
                            Console.Out.WriteLine( "NOTE: The specified directory was found, but it is of type IIsWebDirectory,");
                            Console.Out.WriteLine( "not type IIsWebVirtualDir; the physical path property for the directory" );
                            Console.Out.WriteLine( "is not available.  It will be assumed that the directory is located under" );
                            Console.Out.WriteLine( "the root IIS virtual directory.");
                            Console.Out.WriteLine();

                            vdPhysicalPath = de.Properties["path"].Value.ToString() + @"\" + vd.Name;
                            vdActualName = vd.Name;
                            vdFound = true;

                            break;
                        }

                        // Any other matching entry must carry a path property. If it is missing,
                        // the ToString call throws and the tool reports Error.
                        vdPhysicalPath = vd.Properties["path"].Value.ToString();
                        vdActualName = vd.Name;
                        vdFound = true;

                        break;
                    }
                }


                if ( vdFound)
                {
                    Console.WriteLine("Path to virtual directory " + vdActualName + ":" );
                    Console.WriteLine(vdPhysicalPath);

                    // copy to Clipboard flag
                    if ( args.Length > 1)
                    {
                        // Only the second argument is checked. An unrecognised value there is
                        // silently ignored.
                        string clip = args[1].ToLower();
                        if ( clip == "/c" || clip == "-c")
                        {
                            // set the clipboard
                            Clipboard.SetDataObject(vdPhysicalPath, true);

                            // print out another message
                            Console.WriteLine();
                            Console.WriteLine("The path was copied to the clipboard.  (In a command prompt window, right-click");
                            Console.WriteLine("to paste it.)");
                        }
                    }

                    return (int)ReturnValue.Success;
                }


                Console.WriteLine( "The specified virtual directory could not be found.");
                return (int)ReturnValue.NotFound;
            }
            catch ( Exception e )
            {
                Console.WriteLine("An exception occurred trying to look up the virtual directory.");
                Console.WriteLine("Type: " + e.GetType().ToString() );
                Console.WriteLine("Message: " + e.Message );

                return (int)ReturnValue.Error;
            }
        }

    }
}
