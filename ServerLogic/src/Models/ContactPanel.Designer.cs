#pragma warning disable 1591

namespace ServerLogic.Models
{
    #region Entities
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="ContactPanel")]
    public partial class ContactPanel : BasePanel
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new ContactPanel object.
        /// </summary>
        /// <param name="equipID">Initial value of the EquipID property.</param>
        /// <param name="equipType">Initial value of the EquipType property.</param>
        /// <param name="numOfPorts">Initial value of the NumOfPorts property.</param>
        /// <param name="hwType">Initial value of the HwType property.</param>
        /// <param name="connectorType">Initial value of the ConnectorType property.</param>
        /// <param name="panelType">Initial value of the PanelType property.</param>
        /// <param name="ledColor">Initial value of the LedColor property.</param>
        public static ContactPanel CreateContactPanel(global::System.Int32 equipID, global::System.Int32 equipType, global::System.Int32 numOfPorts, global::System.Int32 hwType, global::System.Int32 connectorType, global::System.Int32 panelType, global::System.Int32 ledColor)
        {
            ContactPanel contactPanel = new ContactPanel();
            contactPanel.EquipID = equipID;
            contactPanel.EquipType = equipType;
            contactPanel.NumOfPorts = numOfPorts;
            contactPanel.HwType = hwType;
            contactPanel.ConnectorType = connectorType;
            contactPanel.PanelType = panelType;
            contactPanel.LedColor = ledColor;
            return contactPanel;
        }

        #endregion
    }

    #endregion
    
}

#pragma warning restore 1591
