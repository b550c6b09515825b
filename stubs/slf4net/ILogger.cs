// Stand-in for slf4net's ILogger: the levels and overloads the program calls.
using System;

namespace slf4net
{
    public interface ILogger
    {
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void Warn(Exception exception, string message);
        void Error(string message);
    }
}
