// Stand-in for the maker's lifetime helper: DisposableBase, a base class whose Dispose runs
// DisposeManagedResources once. The tray imports it under three namespaces (Tobii.Common.Lifetime,
// Tobii.EyeX.Common, and Tobii.EyeX.Interaction.UI.Common in SignalNotificationStateObserver); the
// one real type is Tobii.Common.Lifetime.DisposableBase, and the other two names are empty
// subclasses of it. No file imports two of these namespaces, so no name is ambiguous.
namespace Tobii.Common.Lifetime
{
    using System;

    public abstract class DisposableBase : IDisposable
    {
        private int _disposed;

        public void Dispose()
        {
            if (System.Threading.Interlocked.Exchange(ref _disposed, 1) != 0)
            {
                return;
            }
            DisposeManagedResources();
            GC.SuppressFinalize(this);
        }

        /// <summary>Called once, from the first Dispose.</summary>
        protected virtual void DisposeManagedResources()
        {
        }
    }
}

namespace Tobii.EyeX.Common
{
    /// <summary>The same DisposableBase under the name Tobii.EyeX.Common imports.</summary>
    public abstract class DisposableBase : Tobii.Common.Lifetime.DisposableBase
    {
    }
}

namespace Tobii.EyeX.Interaction.UI.Common
{
    /// <summary>The same DisposableBase under the name Tobii.EyeX.Interaction.UI.Common imports.</summary>
    public abstract class DisposableBase : Tobii.Common.Lifetime.DisposableBase
    {
    }
}
