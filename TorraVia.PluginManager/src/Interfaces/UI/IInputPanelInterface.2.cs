using System;
using System.Windows.Forms;

namespace TorraVia.PluginManager.Interfaces.UI
{
    /// <summary>
    /// IInputPanel Interface - this is the base interface that should be used to develop custom user interface
    /// input panels. These panels are connected to a IBasicDataStructure object. You should also look at the
    /// IInputPanelInterfaceDerived interface for further ways to customise Input Panels.
    /// </summary>
    public interface IInputPanelInterface
    {
        /// <summary>
        /// data is passed as object, so a panel must cast it to its own data structure type.
        /// </summary>
        void ReadFromDataStructure(object data);
        void WriteToDataStructure(object data);
        Control GetControl();
        string GetCaption();
        string GetInputObjectType(); 
        /// <summary>
        /// The meaning of ConditionString is set by each panel.
        /// </summary>
        bool GetIsVisible(string ConditionString);
        /// <summary>
        /// Raised when the user edits a value in the panel.
        /// </summary>
        event EventHandler ValueChanged;
    }

    /// <summary>
    /// IInputPanel Interface extended for more detailed IInputPanels. This interface extends the
    /// base IInputPanelInterface interface with further methods. First is GetIsInitiallyExpanded,
    /// which lets you set whether the panel is initially expanded or initially collapsed. Obviously, this
    /// only works if your input panel has expand/collapse buttons. Next, there is GetIsVisible(data, parentData),
    /// which lets you control the visibility of the input panel based on the data of the Object being
    /// inspected and it's parent data (if applicable). The third method is ProcessSelectedFloorChanged(data),
    /// which lets you know when a sensor floor has had it's 'Is Selected' property changed. Probably only
    /// relevant for IndoorAirQualitySensor units.
    /// </summary>
    public partial interface IInputPanelInterfaceExtended : IInputPanelInterface
    {
        bool GetIsInitiallyExpanded();
        /// <summary>
        /// Lets visibility depend on the inspected object's data and on its parent's data, where
        /// there is a parent.
        /// </summary>
        bool GetIsVisible(object data, object parentData);
        /// <summary>
        /// Called when a sensor floor's 'Is Selected' property changes.
        /// </summary>
        void ProcessSelectedFloorChanged(object data);
        /// <summary>
        /// Gives the index of the navigation group the panel belongs to.
        /// </summary>
        int GetNavGroupIndex();
    }
}
