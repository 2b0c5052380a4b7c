using System.Speech.Synthesis;

namespace SpeechEngine
{
    /// <summary> Speaks alerts aloud through the system speech synthesizer. </summary>
    public class SpeechEngine
    {
        private static SpeechEngine instance;
        private readonly SpeechSynthesizer synthesizer = new SpeechSynthesizer();

        public static SpeechEngine GetInstance()
        {
            if (instance == null)
                instance = new SpeechEngine();
            return instance;
        }

        /// <summary> Queues the phrase and returns at once. </summary>
        public void Say(string text)
        {
            synthesizer.SpeakAsync(text);
        }
    }
}
