// Stand-in for office.dll (namespace Microsoft.Office.Core): the ribbon interfaces shared by the Office hosts.
// The host (stubs/OutlookHost) asks the add-in for its ribbon XML and calls the callbacks named in it.
namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    /// <summary>The ribbon handed to the onLoad callback.</summary>
    public interface IRibbonUI
    {
    }

    /// <summary>The control whose callback is called.</summary>
    public interface IRibbonControl
    {
        string Id { get; }
    }

    /// <summary>An old-style toolbar button; the add-in only names it as a parameter type.</summary>
    public interface CommandBarButton
    {
    }

    public enum MsoTriState
    {
        msoTriStateMixed
    }
}
