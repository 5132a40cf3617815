/*
 * Picks the standard display or the transcribe bar display, numbered 1 and 2.
 */
namespace OptionManagement
{
    public enum TranscribeBarDisplayMode
    {
        Standard = 1,
        TranscribeBar = 2,
    }
}
