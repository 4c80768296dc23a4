/*
 * Event handler delegate returning a Task, letting raisers await each handler.
 */
using System;
using System.Threading.Tasks;

namespace Flex.Desktop.Common
{
    public delegate Task AsyncEventHandler<TEventArgs>(object sender, TEventArgs e) where TEventArgs : EventArgs;
}
