using System;
using System.Collections.Generic;
using System.IO;
using Utilities;

namespace Translate
{
    /// <summary>
    /// Keeps the program's messages, coloured by severity with the colours read from
    /// message_colors.json, and announces each new one.
    /// </summary>
    public static class MessageColorManager
    {
        public const string ColorsFile = "message_colors.json";

        public class MessageAdd : EventArgs
        {
            public MessageColored Message { get; set; }
        }

        public static event EventHandler<MessageAdd> OnMessageAdd;

        /// <summary> Colours by severity ("" is the plain message). </summary>
        public static Dictionary<string, MessageColor> MessageColors { get; private set; } = new Dictionary<string, MessageColor>();

        private static readonly List<MessageColored> messages = new List<MessageColored>();

        public static Dictionary<string, MessageColor> GetMessageColors()
        {
            MessageColors = JsonFile.Read<Dictionary<string, MessageColor>>(Path.Combine(Settings.GetRunningDirectory(), ColorsFile));
            return MessageColors;
        }

        /// <param name="level">Severity; one without colours shows plain.</param>
        /// <param name="target">Window the message is meant for.</param>
        /// <param name="speak">Also say the message aloud.</param>
        public static void AddMessage(string text, string source, string level = "", string target = "DockMessages", bool speak = false)
        {
            MessageColor color;
            if (!MessageColors.TryGetValue(level ?? "", out color))
                color = new MessageColor();
            var message = new MessageColored { Text = text, Source = source, Level = level, Target = target, Colors = color };
            lock (messages)
                messages.Add(message);
            if (speak)
                SpeechEngine.SpeechEngine.GetInstance().Say(text);
            OnMessageAdd?.Invoke(null, new MessageAdd { Message = message });
        }

        /// <summary> A copy of all messages so far, oldest first. </summary>
        public static List<MessageColored> GetMessages()
        {
            lock (messages)
                return new List<MessageColored>(messages);
        }
    }
}
