/*
 * Wraps an action so that any exception it throws first runs a cleanup action. The exception is
 * then rethrown as an ApplicationException that carries the given message and keeps the original
 * as its inner exception.
 */
using System;

namespace Briraria.Delo.Utils.Composer.Helpers
{
    [Obsolete("Переходите на явную обработку Exception")]
    public static class ExceptionHelper
    {
        [Obsolete("Переходите на явную обработку Exception")]
        public static Action<Action> Try(string failMessage)
        {
            // Same as the curried overload, with a cleanup that does nothing.
            return doAction => Try(() => { })(failMessage)(doAction);
        }

        [Obsolete("Переходите на явную обработку Exception")]
        public static Func<string, Action<Action>> Try(Action doClean)
        {
            // Arguments are curried in the order cleanup, message, action; nothing runs until the
            // final action is supplied.
            return failMessage =>
            {
                return doAction =>
                {
                    try
                    {
                        doAction();
                    }
                    catch (Exception ex)
                    {
                        // Cleanup runs before the wrapping; if cleanup itself throws, that
                        // exception propagates instead.
                        doClean();
                        throw new ApplicationException(failMessage, ex);
                    }
                };
            };
        }

        [Obsolete("Переходите на явную обработку Exception")]
        public static void Raise(string failMessage)
        {
            throw new ApplicationException(failMessage);
        }
    }
}
