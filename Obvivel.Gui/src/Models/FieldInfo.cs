namespace Obvivel.Gui.Models
{
    /// <summary>
    /// Although a valid description of a field, should not be confused with the actual value.
    /// 
    /// Example: { Key = "House", Title = "Owner's House" } Can be the description.
    /// 
    /// To understand it better, think of this as a valid description of a column from the database.
    /// 
    /// The actual values are to be read from the GUI
    /// </summary>
    public class FieldInfo
    {
        /// <summary>
        /// In case this description needs to be referenced,
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Title can be used on the User Interface if this information needs to be rendered
        /// </summary>
        public string Title { get; set; }
    }
}
