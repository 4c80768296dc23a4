/*
 * Extends a multicast asynchronous event delegate so that each subscriber can be enumerated on its
 * own or all of them awaited together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Flex.Desktop.Common
{
    public static class AsyncEventHandlerExtensions
    {
        public static IEnumerable<AsyncEventHandler<TEventArgs>> GetHandlers<TEventArgs>(this AsyncEventHandler<TEventArgs> handler) where TEventArgs : EventArgs
        {
            return handler.GetInvocationList().Cast<AsyncEventHandler<TEventArgs>>();
        }

        public static Task InvokeAllAsync<TEventArgs>(this AsyncEventHandler<TEventArgs> handler, object sender, TEventArgs e) where TEventArgs : EventArgs
        {
            // Task.WhenAll enumerates the query at once, so every subscriber starts before any is
            // awaited; the returned task ends when all have ended and carries their exceptions.
            return Task.WhenAll(handler
                .GetHandlers()
                .Select(handleAsync => handleAsync(sender, e)));
        }
    }
}
