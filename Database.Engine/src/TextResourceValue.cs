/*
 * One translation: the text Value of key KeyId in language LanguageId, with a navigation to each.
 */
namespace Database.Engine.Model
{
    public class TextResourceValue
    {
        public int Id { get; set; }
        public int KeyId { get; set; }
        public int LanguageId { get; set; }
        public string Value { get; set; }
    
        public virtual Language Language { get; set; }
        public virtual TextResourceKey TextResourceKey { get; set; }
    }
}
