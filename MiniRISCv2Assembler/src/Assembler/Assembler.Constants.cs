/*
 * Names the three values a section can take, none, code or data.
 */
namespace MiniRISCv2Assembler.Assembler
{
    #region Constants

    internal enum SectionType
    {
        None,
        Code,
        Data
    }

    #endregion
}
