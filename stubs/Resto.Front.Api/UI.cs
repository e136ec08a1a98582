// Stand-in for the front program's plug-in API (Resto.Front.Api): only the members that the plug-in calls.
using System.Collections.Generic;

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        void ShowOkPopup(string title, string message);

        /// <summary>
        /// Returns the index of the chosen item, or -1 when the chooser is dismissed.
        /// </summary>
        int ShowChooserPopup(string title, IReadOnlyList<string> items, int selectedIndex);

        void ShowErrorPopup(string message);
    }

    public interface IReceiptPrinter
    {
    }
}
