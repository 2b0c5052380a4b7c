// Stand-in for System.Speech (absent under Mono): a SpeechSynthesizer whose "audio device" is the
// log. Each spoken phrase is written to the console and to Trace; speaking takes about as long as
// saying the words at the set rate, so State and SpeakCompleted behave like a real voice.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;

namespace System.Speech.Synthesis
{
    public enum SynthesizerState { Ready, Speaking, Paused }

    public enum VoiceGender { NotSet, Male, Female, Neutral }

    public class VoiceInfo
    {
        internal VoiceInfo(string name, VoiceGender gender) { Name = name; Gender = gender; }
        public string Name { get; }
        public VoiceGender Gender { get; }
        public Globalization.CultureInfo Culture => Globalization.CultureInfo.InvariantCulture;
    }

    public class InstalledVoice
    {
        internal InstalledVoice(VoiceInfo info) { VoiceInfo = info; }
        public VoiceInfo VoiceInfo { get; }
        public bool Enabled { get; set; } = true;
    }

    public class Prompt
    {
        internal Prompt(string text) { Text = text; }
        internal string Text { get; }
        public bool IsCompleted { get; internal set; }
    }

    public class SpeakCompletedEventArgs : EventArgs
    {
        internal SpeakCompletedEventArgs(Prompt prompt) { Prompt = prompt; }
        public Prompt Prompt { get; }
    }

    public sealed class SpeechSynthesizer : IDisposable
    {
        static readonly VoiceInfo logVoice = new VoiceInfo("Log", VoiceGender.Neutral);

        readonly Queue<Prompt> queue = new Queue<Prompt>();
        Thread worker;
        int volume = 100, rate;

        public SynthesizerState State { get; private set; } = SynthesizerState.Ready;
        public VoiceInfo Voice { get; private set; } = logVoice;

        /// <summary>0..100</summary>
        public int Volume
        {
            get { return volume; }
            set { if (value < 0 || value > 100) throw new ArgumentOutOfRangeException(nameof(value)); volume = value; }
        }

        /// <summary>-10..10</summary>
        public int Rate
        {
            get { return rate; }
            set { if (value < -10 || value > 10) throw new ArgumentOutOfRangeException(nameof(value)); rate = value; }
        }

        public event EventHandler<SpeakCompletedEventArgs> SpeakCompleted;

        public ReadOnlyCollection<InstalledVoice> GetInstalledVoices()
        {
            return new ReadOnlyCollection<InstalledVoice>(new[] { new InstalledVoice(logVoice) });
        }

        public void SelectVoice(string name)
        {
            if (name != logVoice.Name)
                throw new ArgumentException("No voice named " + name + " is installed.");
            Voice = logVoice;
        }

        /// <summary>
        /// The gender is ignored, so the single Log voice is always chosen. System.Speech picks an
        /// installed voice that matches the hint.
        /// </summary>
        public void SelectVoiceByHints(VoiceGender gender) { Voice = logVoice; }

        public void SetOutputToDefaultAudioDevice() { }

        public void Speak(string textToSpeak)
        {
            Prompt prompt = new Prompt(textToSpeak);
            State = SynthesizerState.Speaking;
            Say(prompt);
            State = SynthesizerState.Ready;
        }

        public Prompt SpeakAsync(string textToSpeak)
        {
            Prompt prompt = new Prompt(textToSpeak);
            lock (queue)
            {
                queue.Enqueue(prompt);
                State = SynthesizerState.Speaking;
                if (worker == null)
                {
                    worker = new Thread(Run) { IsBackground = true, Name = "Speech" };
                    worker.Start();
                }
            }
            return prompt;
        }

        public void SpeakAsyncCancelAll()
        {
            // This drops only the prompts that are still waiting, and the prompt being said runs
            // to its end. Dropped prompts never set IsCompleted and never raise SpeakCompleted.
            // System.Speech instead stops the current prompt and raises SpeakCompleted with
            // Cancelled set for each one.
            lock (queue)
                queue.Clear();
        }

        void Run()
        {
            while (true)
            {
                Prompt prompt;
                lock (queue)
                {
                    if (queue.Count == 0)
                    {
                        State = SynthesizerState.Ready;
                        worker = null;
                        return;
                    }
                    prompt = queue.Dequeue();
                }
                Say(prompt);
            }
        }

        void Say(Prompt prompt)
        {
            string line = string.Format("[speech vol {0}] {1}", volume, prompt.Text);
            Console.WriteLine(line);
            Trace.WriteLine(line);

            // About 150 words a minute at rate 0; each rate step is about 10 % faster or slower.
            int words = Math.Max(1, (prompt.Text ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length);
            Thread.Sleep((int)(words * 400 / Math.Pow(1.1, rate)));

            prompt.IsCompleted = true;
            SpeakCompleted?.Invoke(this, new SpeakCompletedEventArgs(prompt));
        }

        public void Dispose()
        {
            SpeakAsyncCancelAll();
        }
    }
}
