/*
 * A language row with a display name and a culture code, and the text values written in that
 * language.
 */
namespace Database.Engine.Model
{
    using System.Collections.Generic;
    
    public class Language
    {
        public Language()
        {
            this.TextResourceValues = new HashSet<TextResourceValue>();
        }
    
        public int Id { get; set; }
        public string Name { get; set; }
        public string CultureCode { get; set; }
    
        public virtual ICollection<TextResourceValue> TextResourceValues { get; set; }
    }
}
