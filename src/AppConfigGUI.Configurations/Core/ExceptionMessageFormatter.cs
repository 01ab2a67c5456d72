/*
 * Builds one string from an exception and each inner exception below it, outermost first, one
 * message per line; an outer "A" wrapping "B" gives "A\nB".
 */
using System;
using System.Collections.Generic;

namespace AppConfigGUI.Core.Exceptions
{
    public class ExceptionMessageFormatter
    {
        public static string GetMessage(Exception e)
        {
            List<string> exceptionMsgs = [];

            Exception? currentEx = e;
            while (currentEx != null)
            {
                exceptionMsgs.Add(currentEx.Message);
                currentEx = currentEx.InnerException;
            }

            return string.Join("\n", exceptionMsgs);
        }
    }
}
