namespace Obvivel.Gui.Models
{
    public class CustomTypeNamePart
    {
        /// <summary>
        /// Pre-made CustomTypeNamePart to be used as default values.
        /// Used for copy and in place of null reference
        /// </summary>
        public static readonly CustomTypeNamePart[] DefaultFields = new[]
        {
            new CustomTypeNamePart { PredefinedField = new FieldInfo { Key = "RevitFamilyTypeName", Title = "Default Name" } },
            new CustomTypeNamePart { PredefinedField = new FieldInfo { Key = "Model", Title = "Model Number" } }
        };

        /// <summary>
        /// Extra information to be displayed. Should not be exported.
        /// It is null for a custom field
        /// </summary>
        public FieldInfo PredefinedField { get; set; }

        /// <summary>
        /// Custom information, entered by the user
        /// </summary>
        public string CustomField { get; set; }

        /// <summary>
        /// The displayed value.
        /// When used with predefined values, displays the field's title instead of the value;
        /// otherwise displays the custom value in quotes.
        /// </summary>
        public string Title => PredefinedField?.Title ?? $"\"{CustomField}\"";

        /// <summary>
        /// Tha actual value. When used with predefined values, returns the value of the
        /// wall from the matched field.
        /// </summary>
        public string GetValue(Wall wall)
        {
            if (PredefinedField == null)
            {
                // Returns the user's text as entered, without the quotes that Title adds. A custom
                // part with no text shows as "" in Title.
                return CustomField;
            }

            // Reads the wall value under the field's key, so Key "Model" gives that wall's Model
            // entry.
            return wall.TryGetValue(PredefinedField.Key);
        }

        /// <summary>
        /// This property indicates the Model field.
        /// </summary>
        public bool IsModelField => PredefinedField?.Key == "Model";
    }
}
