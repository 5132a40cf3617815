/*
 * Sets the voice recognition span: the entire file, or only between index marks.
 */
namespace OptionManagement
{
    public enum VoiceRecognitionRange
    {
        EntireFile = 1,
        /// <summary>
        /// Gets 2 implicitly, one more than EntireFile.
        /// </summary>
        BetweenIndexMarks
    }
}
