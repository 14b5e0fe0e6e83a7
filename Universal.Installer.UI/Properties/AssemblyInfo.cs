using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Universal.Installer.UI;

// Burn's managed host creates the class this names and calls its Run().
[assembly: BootstrapperApplication(typeof(CustomBootstrapper))]
