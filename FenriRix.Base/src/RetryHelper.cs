/*
 * Runs a function and retries it after any exception, pausing a fixed interval between attempts.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace FenriRix.Base
{
    public static class RetryHelper
    {
        /// <summary>
        /// Makes up to retryAttempts + 1 calls; with 2 attempts and 500 ms, it sleeps 500 ms before
        /// the second and third calls. If all fail, every caught exception is thrown together in an
        /// AggregateException.
        /// </summary>
        public static T Execute<T>(Func<T> action, int retryAttempts = 0, int retryInterval = 0)
        {
            var exceptionList = new List<Exception>();
            for (var tries = 0; tries <= retryAttempts; tries++)
            {
                try
                {
                    if (tries > 0)
                    {
                        Thread.Sleep(retryInterval);
                    }

                    return action.Invoke();
                }
                catch (Exception ex)
                {
                    exceptionList.Add(ex);
                }
            }

            throw new AggregateException(exceptionList);
        }
    }
}
