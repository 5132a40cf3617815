/*
 * Chooses what the transcribe bar length shows: LengthInstead (1) or RemainTime (2).
 */
namespace OptionManagement
{
    public enum TranscribeBarLength
    {
        LengthInstead = 1,
        RemainTime = 2
    } 
}
