/*
 * Lists the app languages; the members after English count up from 1, German 1 to Hindi 21, so
 * inserting or reordering a member changes the number of every later member.
 */
namespace Foundation.Core.BusinessLayer.Configuration
{
    /// <summary>
    /// App languages; English is 0.
    /// </summary>
    public enum EnumLanguage
    {
        English = 0,
        German,
        Chinese,
        Chinese_Traditional,
        Japanese,
        Dutch,
        Italian,
        Spanish,
        French,
        Norwegian,
        Turkish,
        Czech,
        Polish,
        Portuguese,
        Danish,
        Swedish,
        Russian,
        Korean,
        Hungarian,
        Finnish,
        Thai,
        Hindi
    }
}
