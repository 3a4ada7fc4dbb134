/*
 * Declares a delegate that returns a report directory string, and an extended toolbar contract
 * that supplies bar appearance, extra commands, main menu links and a dock column and row.
 */
using System.Collections.Generic;
using DevExpress.Utils;
using DevExpress.XtraBars;

namespace TorraVia.PluginManager
{
    public delegate string RequestReportDirectoryDelegate();

    public interface IToolbarInterfaceExtended : IToolbarInterface
    {
        AppearanceObject GetBarAppearance();
        List<AdditionalTorraViaCommand> GetAdditionalTorraViaCommands();
        List<MainMenuLink> GetMainMenuItemLinks();
        int GetDockCol();
        int GetDockRow();
    }
}
