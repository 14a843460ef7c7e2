using System;
using System.Web;
using DotNetNuke;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.FileSystem;
using RALTERIX.DNN.Modules.Download.Business;
using RALTERIX.DNN.Modules.Download.Data;

namespace RALTERIX.DNN.Modules.Download.Business
{
    /// <summary>
    /// Upgrade hook the framework calls once per installed module version.
    /// </summary>
    public class Controller : IUpgradeable 
    {
        public string UpgradeModule(string Version)
        {
            string str = " In Custom Uprade Version " + Version + "<br>";
			// Only version 01.00.00 triggers the data migration; any other version returns just
			// the header text.
			switch(Version)
            {
                case "01.00.00":
                    // private assemblies may have already been copied via the manifest file(s)
                    // MAKE SURE ALL SHARED ASSEMBLY FILES ARE LISTED IN THE MANIFEST - otherwise they may not correctly be removed during uninstall
                    CustomUpgrade objUpgrade = new CustomUpgrade();
                    // The header text is replaced, not appended, by the migration result.
                    str = objUpgrade.UpgradeDNNDownload();
                    str = str + "<br>";
                    break;
            }

            return str;
        }
 
    }
    
  }
