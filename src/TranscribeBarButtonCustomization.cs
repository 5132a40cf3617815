/*
 * Two-valued option for showing a transcribe bar button or not, numbered from 1.
 */
namespace OptionManagement
{
    public enum TranscribeBarButtonCustomization
    {
        NonDisplayButton = 1,
        DisplayButton = 2
    }
}
