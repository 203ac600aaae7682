/*
 * Selects localized text by language. Each concrete subclass of the abstract Language returns one
 * fixed field of a Translation, so the active language object decides which of the eight strings
 * callers receive. The base constructor stores an index, a code, and English and native names
 * without checking them. The subclasses add nothing beyond GetText.
 */
namespace LanvaTor.Utility
{
    public abstract class Language
    {
        public byte index;
        public string code;
        public string nameEnglish;
        public string nameNative;

        /// <summary>
        /// Each implementation reads one field directly, so a null translation throws a
        /// NullReferenceException in every subclass here.
        /// </summary>
        public abstract string GetText(Translation translation);

        /// <summary>
        /// Language is abstract, so this constructor runs only through a subclass's base call; all
        /// four values are stored as given.
        /// </summary>
        public Language(byte index, string code, string nameEnglish, string nameNative)
        {
            this.index = index;
            this.code = code;
            this.nameEnglish = nameEnglish;
            this.nameNative = nameNative;
        }
    }
    /// <summary>
    /// Returns translation.EN, which stays "Undefined" unless that Translation has set it.
    /// </summary>
    public class LanguageEN : Language
    {
        public LanguageEN(byte index, string code, string nameEnglish, string nameNative) : base(index, code, nameEnglish, nameNative) { }
        /// <summary>
        /// Adding a language needs a new subclass like these and a matching string field on
        /// Translation, because GetText names the field directly.
        /// </summary>
        public override string GetText(Translation translation)
        {
            return translation.EN;
        }
    }
    public class LanguagePL : Language
    {
        public LanguagePL(byte index, string code, string nameEnglish, string nameNative) : base(index, code, nameEnglish, nameNative) { }
        public override string GetText(Translation translation)
        {
            return translation.PL;
        }
    }
    public class LanguageRU : Language
    {
        public LanguageRU(byte index, string code, string nameEnglish, string nameNative) : base(index, code, nameEnglish, nameNative) { }
        public override string GetText(Translation translation)
        {
            return translation.RU;
        }
    }
    public class LanguageES : Language
    {
        public LanguageES(byte index, string code, string nameEnglish, string nameNative) : base(index, code, nameEnglish, nameNative) { }
        public override string GetText(Translation translation)
        {
            return translation.ES;
        }
    }
    public class LanguageBR : Language
    {
        public LanguageBR(byte index, string code, string nameEnglish, string nameNative) : base(index, code, nameEnglish, nameNative) { }
        public override string GetText(Translation translation)
        {
            return translation.BR;
        }
    }
    public class LanguageTR : Language
    {
        public LanguageTR(byte index, string code, string nameEnglish, string nameNative) : base(index, code, nameEnglish, nameNative) { }
        public override string GetText(Translation translation)
        {
            return translation.TR;
        }
    }
    public class LanguageFR : Language
    {
        public LanguageFR(byte index, string code, string nameEnglish, string nameNative) : base(index, code, nameEnglish, nameNative) { }
        public override string GetText(Translation translation)
        {
            return translation.FR;
        }
    }
    public class LanguageDE : Language
    {
        public LanguageDE(byte index, string code, string nameEnglish, string nameNative) : base(index, code, nameEnglish, nameNative) { }
        public override string GetText(Translation translation)
        {
            return translation.DE;
        }
    }
}
