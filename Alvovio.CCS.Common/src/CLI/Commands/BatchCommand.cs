/*
 * Implements the Batch command. It reads a text file named by the File option and passes each
 * line, in file order, to CLI.Instance.RunCommand, so several commands run inside one invocation.
 * The class attributes declare the command's name, kind, summary, description, required option and
 * examples. The help command reads these attributes and substitutes %ProcessName% when it renders
 * them. Execute depends only on CmdLine, which starts as the shared CommandLine.Instance and can
 * be replaced through its setter before Execute runs.
 */
using System;
using System.IO;

using Alvovio.CCS.Common.CLI.Attributes;
using Alvovio.CCS.Common.CommandLine;
using Alvovio.CCS.Common.Reflection;
using Alvovio.CCS.Common.Text;
using Alvovio.Logging;

namespace Alvovio.CCS.Common.CLI.Commands
{
    // Command gives the name the help command prints, and CommandType.Normal marks this class as a
    // command rather than an option. The RequiredOption File declared below is shown without
    // brackets in the help syntax line, and it is the key Execute reads.
    [Command("Batch")]
    [CommandType(CommandType.Normal)]
    [Summary(@"Executes a series of %ProcessName% commands that are specified in an external text file.")]

    [Description("The Batch command is used to execute multiple commands in sequence using %ProcessName%. A single command performs the following operations:\n\n" +
                 "1. Loads configuration data from the data store (unless suppressed with /NoOpen)\n" +
                 "2. Performs the specified command\n" +
                 "3. Saves configuration data back to the data store (if /Save is specified)\n\n" +
                 "If you have multiple operations that you want to perform (such as registering multiple components and/or hosts), the additional overhead of loading and saving the configuration data for each command is onerous. When the batch command is used, you can specify a list of commands which are executed between the load and save operations of %ProcessName%:\n" +
                 "1. Loads configuration data from the data store (unless suppressed with /NoOpen)\n" +
                 "2. Performs the batch command\n" +
                 "   a. Read the command line from the command file (specified by the /File parameter)\n" +
                 "   b. Perform each listed command\n" +
                 "3. Saves configuration data back to the data store (if /Save is specified)\n\n" +
                 "By convention, these batch command files should be stored with a .%ProcessName%.txt extension, such as ConfigurationData.%ProcessName%.txt. Like other command, specify /Save to persist any changes to the configuration store. Notice also that the batch command file consists entirely of Register commands. In this case it is obvious we are building a configuration datastore from scratch so we specify the /NoOpen option to start with a clean slate.")]

    [RequiredOption("File", "[batch file]", "The name of the %ProcessName% command batch file to be executed.",
                    "/File=NewInstallation.%ProcessName%.txt")]

    [Example("; Register Core Components\n" +
             "Register /File=Adam.Component.Registration.xml /Host=AppServerHost1 /Property=\"ApplicationPath;String;C:\\Program Files\\Alvovio\\CSM\\Adam\" /Property=\"ParentLink;ComponentRef;http://www.csm.example/CSM/Components/Infrastructure/AppServer?Host=AppServerHost1\"\n" +
             "Register /File=ManagementServices.Component.Registration.xml /Host=CertificateAuthorityHost /Property=\"ApplicationPath;String;C:\\Program Files\\Alvovio\\CSM\\ManagementServices\" /Property=\"ParentLink;ComponentRef;http://www.csm.example/CSM/Components/Infrastructure/AppServer?Host=AppServerHost1\"\n" +
             "Register /File=SQLServer.Component.Registration.xml /Host=SQLHost1 /Property=\"ConnectionString;SecureDataRef;securedata://www.csm.example/CSM/Components/Infrastructure/SQLServer/ConnectionString\" /Property=\"ParentLink;ComponentRef;http://www.csm.example/CSM/Components/Infrastructure/AppServer?Host=AppServerHost1\"\n" +
             "Register /File=AppServer.Component.Registration.xml /Host=AppServerHost1 /Property=\"ApplicationPath;String;C:\\Program Files\\Alvovio\\CSM\\AppServer\" /Property=\"Share;String;CSMAppServer\"\n" +
             "Register /File=Sites.Component.Registration.xml\n" +
             "Register /File=Blade.Component.Registration.xml\n" +
             "Register /File=DataCollectors.Component.Registration.xml\n" +
             "Register /File=Platforms.Component.Registration.xml\n" +
             "Register /File=AdvertisedDependencies.Component.Registration.xml\n" +
             "; Register Miscellaneous Stuff\n" +
             "Register /File=BVIS.Component.Registration.xml /Host=BVISHost1 /Property=DefaultCredentials;ComponentRef;http://www.csm.example/CSM/Components/Credentials/Windows/Domain/TestDomain/Administrator\n" +
             "; Register HsnBlade01\n" +
             "Register /File=Blade.Component.Registration.xml /Host=HsnBlade01 /Property=\"IsBladeRunner;Boolean;True\" /Property=\"AppServerHost;String;AppServerHost1\" /Property=\"ApplicationPath;String;C:\\Program Files\\Alvovio\\CSM\\Blade\" /Property=\"Site;ComponentRef;http://www.csm.example/CSM/Components/Sites/Houston\" /Property=\"ParentLink;ComponentRef;http://www.csm.example/CSM/Components/Infrastructure/AppServer?Host=AppServerHost1\" /Property=\"VisualizationImage;ComponentRef;http://www.csm.example/CSM/Components/ConfigurationUI/Resources/Images/BladeRunner\" /Property=\"Role;ComponentRef;http://www.csm.example/CSM/Components/Roles/BladeRunner\"\n" +
             "Register /File=DataCollectors.Component.Registration.xml /Host=HsnBlade01 /Property=\"Site;ComponentRef;http://www.csm.example/CSM/Components/Sites/Houston\" /Property=ParentLink;ComponentRef;http://www.csm.example/CSM/Components/Infrastructure/Blade?Host=HsnBlade01\n\n",
                    @"A batch command file that registers a bunch of CCS infrastructure components and also a single blade instance")]

    [Example(@"%ProcessName% batch /file=ConfigurationData.%ProcessName%.txt /save /noopen",
                    @"Executes the commands in ConfigurationData.%ProcessName% against the default data store (ADAM on the local machine). Specifying /noopen causes any existing configuration data to be overwritten, otherwise the commands would be executed on the current state of the datastore.")]

    public class BatchCommand : ICLICommand
    {
        // Starts as the process-wide CommandLine.Instance, so CmdLine is never null before
        // anything assigns it.
        CommandLine.CommandLine _CommandLine = CommandLine.CommandLine.Instance;

        // Assigning a different CommandLine here changes which File value Execute reads.
        public Alvovio.CCS.Common.CommandLine.CommandLine CmdLine
        {
            get { return _CommandLine; }
            set { _CommandLine = value; }
        }


        // Resolves the batch file, reads it whole, then runs each line as a separate command.
        public void Execute()
        {
            string fileName = CmdLine["File"].Value;

            // File.Exists also returns false for a null, empty or malformed path, so those cases
            // throw FileNotFoundException here too, with the name attached.
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Could not find batch command file", fileName);

            // Every line is read before the first one runs, so the command list is fixed at the
            // start. Blank lines and lines starting with ';', as in the example file, go to
            // RunCommand like any other line.
            string[] lines = System.IO.File.ReadAllLines(fileName);
            Array.ForEach(lines, CLI.Instance.RunCommand);
        }

    }
}
