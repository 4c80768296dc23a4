/*
 * Carries the signed-in state passed to LoggedInStatusChanged handlers.
 */
using System;

namespace Flex.Desktop.Common
{
    public class LoginServiceChangeEventArgs : EventArgs
    {
        public bool IsLoggedIn;
    }
}
