/*
 * Turns context state changes at the show-notification path into SignalledNotification events. The
 * constructor registers StateChangedHandler with the context and keeps the returned ticket. Each
 * callback checks the result, reads the notification type from the state bag and raises the event.
 * Disposal unregisters the handler with that ticket.
 */
using System;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Interaction.Core.InterProcessUtils;
using Tobii.EyeX.Interaction.UI.Common;
using Tobii.EyeX.Model;
using Tobii.Common.Logging;

namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    public class SignalNotificationStateObserver : DisposableBase, ISignalNotificationStateObserver
    {
        private readonly IContext _context;
        /// <summary>
        /// Handle returned by registration and needed to unregister; zero marks that no
        /// registration is left to remove.
        /// </summary>
        private int _ticket;

        public SignalNotificationStateObserver(IContext context)
        {
            _context = context;
            _ticket = _context.RegisterStateChangedHandler(SignalledNotificationStatePaths.ShowNotification, StateChangedHandler);
        }

        public event EventHandler<SignalledNotificationType> SignalledNotification;

        protected override void DisposeManagedResources()
        {
            // Zeroing the ticket after unregistering makes any later dispose skip the unregister
            // call.
            if (_ticket != 0)
            {
                _context.UnregisterStateChangedHandler(_ticket);
                _ticket = 0;
            }

            base.DisposeManagedResources();
        }

        private void StateChangedHandler(IAsyncData asyncData)
        {
            // The async data is disposed on every path, including the early returns below.
            using (asyncData)
            {
                ResultCode resultCode;
                // Callbacks with no readable result code, or with a result other than Ok, are
                // dropped without logging and without raising the event.
                if (!asyncData.TryGetResultCode(out resultCode))
                {
                    return;
                }

                if (resultCode != ResultCode.Ok)
                {
                    return;
                }

                using (var stateBag = asyncData.GetDataAs<StateBag>())
                {
                    SignalledNotificationType notificationType;
                    if (!stateBag.TryGetStateValue(SignalledNotificationStatePaths.ShowNotification, out notificationType))
                    {
                        this.LogError(string.Format("Method {0} could not get SignalledNotificationType from statebag. ", "SignalNotificationStateObserver"));
                        return;
                    }

                    // Invoke event.
                    if (SignalledNotification != null)
                    {
                        SignalledNotification(this, notificationType);
                    }

                    this.LogDebug(string.Format("Method {0} invoked event SignalledNotification with enum {1}.", "StateChangedHandler", notificationType));
                }
            }
        }
    }

    public interface ISignalNotificationStateObserver
    {
        event EventHandler<SignalledNotificationType> SignalledNotification;
    }
}
