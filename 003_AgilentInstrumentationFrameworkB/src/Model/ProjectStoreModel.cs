using System.Collections.Generic;

namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    /// <summary>
    /// Manages Project Store models.
    /// </summary>
    public class ProjectStoreModel
    {
        /// <summary>
        /// Gets or sets project store ID
        /// </summary>
        public string Store_id
        {
            // Every scalar field of this model is a string, including flags, dates and times, so
            // nothing is parsed or checked when a value is set. Unset fields stay null.
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the project name.
        /// </summary>
        /// <value>
        /// The project name.
        /// </value>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the type of the store_.
        /// </summary>
        /// <value>
        /// The type of the store_.
        /// </value>
        public string Store_type_id
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the connection.
        /// </summary>
        /// <value>
        /// The connection.
        /// </value>
        public string[] Connection
        {
            // The array may be null or empty, so callers must check before indexing. The setter
            // keeps the array it is given, so later changes to that array show through this
            // property.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the device_interface.
        /// </summary>
        /// <value>
        /// The device_interface.
        /// </value>
        public string Device_interface
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the has_firmware.
        /// </summary>
        /// <value>
        /// The has_firmware.
        /// </value>
        public string Has_firmware
        {
            // Has_firmware is text, not a bool, like IsPublish and FirmwarePackageMandatory.
            // Reading it as a flag needs explicit parsing, and this model gives no meaning to
            // null, empty or unexpected text.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the checksum.
        /// </summary>
        /// <value>
        /// The checksum.
        /// </value>
        public string Checksum
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ticket_id.
        /// </summary>
        /// <value>
        /// The ticket_id.
        /// </value>
        public string Ticket_id
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the available_on.
        /// </summary>
        /// <value>
        /// The available_on.
        /// </value>
        public string AvailableOn
        {
            // Availability and publish dates are strings with no format enforced. Comparing them
            // as text orders them correctly only when both use the same sortable format.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the available_until.
        /// </summary>
        /// <value>
        /// The available_until.
        /// </value>
        public string AvailableUntil
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the published_on.
        /// </summary>
        /// <value>
        /// The published_on.
        /// </value>
        public string PublishOn
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the published_until.
        /// </summary>
        /// <value>
        /// The published_until.
        /// </value>
        public string PublichUntil
        {
            // This pairs with PublishOn, but nothing here ensures the end comes after the start or
            // that both are set.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the is_publish.
        /// </summary>
        /// <value>
        /// The is_publish.
        /// </value>
        public string IsPublish
        {
            // IsPublish must be parsed before it is used as a condition, the same as Has_firmware.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the upgrade type.
        /// </summary>
        /// <value>
        /// The upgrade type.
        /// </value>
        public string UpgradeType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the reboot time.
        /// </summary>
        /// <value>
        /// The reboot time.
        /// </value>
        public string RebootTime
        {
            // The reboot time is text and this model records no unit for it. Parse it and agree
            // the unit before using it as a delay.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the store model.
        /// </summary>
        /// <value>
        /// The store model from store database.
        /// </value>
        public string StoreModel
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the connection info.
        /// </summary>
        /// <value>
        /// The connection info.
        /// </value>
        public List<ConnectionInfo> ConnectionInfo
        {
            // The list is null until assigned, because no constructor creates it, so calling Add
            // on a fresh instance throws NullReferenceException. The assigned list is kept by
            // reference and shared with whoever assigned it.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the firmware package config Setting.
        /// </summary>
        /// <value>
        /// The firmware package config.
        /// </value>
        public string FirmwarePackageConfig
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the firmware package mandatory Setting.
        /// </summary>
        /// <value>
        /// The firmware package mandatory setting.
        /// </value>
        public string FirmwarePackageMandatory
        {
            // The mandatory setting is stored as text like FirmwarePackageConfig. Interpreting it
            // as required or optional is left to the caller.
            get;
            set;
        }
    }

    /// <summary>
    /// the device connection info
    /// </summary>
    public class ConnectionInfo
    {
        /// <summary>
        /// Gets or sets the name of the connection.
        /// </summary>
        /// <value>
        /// The connection name.
        /// </value>
        public string ConnectionName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the type id of the connection.
        /// </summary>
        /// <value>
        /// The type id of connection.
        /// </value>
        public string ConnectionTypeId
        {
            // The type id is a string, so matching it against a parameter's ConnectionTypeId is a
            // plain text comparison in which case and whitespace matter.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the display name of the connection.
        /// </summary>
        /// <value>
        /// The display name of the connection.
        /// </value>
        public string DisplayAs
        {
            get;
            set;
        }

        /// <summary>
        /// the list of connection parameters.
        /// </summary>
        public List<connectionParameterInfo> ConnectionParameterInfos
        {
            // The parameter list is null until assigned, with the same sharing rule as
            // ConnectionInfo on the store model.
            get;
            set;
        }
    }

    /// <summary>
    /// Store connection parameter info.
    /// </summary>
    public class connectionParameterInfo
    {
       /// <summary>
        /// Gets or sets the id of the connection parameter.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public string Id
        {
            // Id, EditId and ConnectionId are separate strings. Nothing here ties a parameter back
            // to its ConnectionInfo or keeps these ids consistent.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the id of the connection parameter for editing.
        /// </summary>
        /// <value>
        /// edit id
        /// </value>
        public string EditId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the connection id of the connection parameter.
        /// </summary>
        /// <value>
        /// connection id
        /// </value>
        public string ConnectionId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the type of the connection parameter.
        /// </summary>
        /// <value>
        /// input type name
        /// </value>
        public string FieldType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the parameter's display name.
        /// </summary>
        /// <value>
        /// The parameter's display name.
        /// </value>
        public string Display
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the connection parameter as displayed in UI.
        /// </summary>
        /// <value>
        /// The name of the connection parameter as displayed in UI.
        /// </value>
        public string FrontDisplay
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the connection parameter is editable or not.
        /// </summary>
        /// <value>
        /// The editable flag.
        /// </value>
        public string IsEditable
        {
            // The editable flag is text, so it must be parsed before it controls whether a field
            // can be changed. Null gives no defined answer.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the connection parameter.
        /// </summary>
        /// <value>
        /// The name of the connection parameter.
        /// </value>
        public string FieldName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the connection parameter value.
        /// </summary>
        /// <value>
        /// Connection parameter value.
        /// </value>
        public string Value
        {
            // The value is held as text whatever FieldType says, so any conversion to a number or
            // other type happens outside this model.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the sort order.
        /// </summary>
        /// <value>
        /// Sort order of connection parameters.
        /// </value>
        public string SortOrder
        {
            // Sort order is a string, so sorting on it as text puts "10" before "2". Parse it as a
            // number to get the intended order.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the connection type id of the connection parameter.
        /// </summary>
        /// <value>
        /// The connection type id.
        /// </value>
        public string ConnectionTypeId
        {
            // ConnectionTypeId and DisplayAs repeat the fields of the same name on ConnectionInfo.
            // Nothing keeps the two copies in step when one of them changes.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the connection display name of the connection parameter.
        /// </summary>
        /// <value>
        /// The connection display name of the connection parameter.
        /// </value>
        public string DisplayAs
        {
            get;
            set;
        }
    }
}
