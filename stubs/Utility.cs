// Stand-in for the host's logging and exception types. A tool message is shown in the host's
// output as soon as it is made; here that output is the console.
using System;
using DRAVEVIO.PCM.Utility.Logging;

namespace DRAVEVIO.PCM.Utility.Logging
{
    public enum Category { Exception, Warning }

    public class PCMToolMessage
    {
        public PCMToolMessage(string message, Category category, string source, string caption)
        {
            Console.WriteLine(category + " [" + caption + "] " + message);
        }
    }
}

namespace DRAVEVIO.PCM.Utility.Exceptions
{
    public class PCMToolException : Exception
    {
        public PCMToolException(string message) : base(message) { }

        public PCMToolException(string message, Category category) : base(message) { }
    }
}
