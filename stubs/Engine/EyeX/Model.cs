// Stand-in for the older eye-tracking engine client library (Tobii.EyeX.Model). Its context, async
// data, state bag and property bag are the newer client's (Tobii.Interaction.Model) under the older
// names: each older interface or class derives from the newer one, so an older IContext can be
// passed wherever the newer one is taken. Only the members the older callers use are added.
namespace Tobii.EyeX.Model
{
    using System;

    public interface IContext : Tobii.Interaction.Model.IContext
    {
        new Tobii.EyeX.Client.ConnectionState ConnectionState { get; }

        new event EventHandler<Tobii.EyeX.Client.ConnectionStateChangedEventArgs> ConnectionStateChanged;

        int RegisterStateChangedHandler(string statePath, Action<IAsyncData> handler);
    }

    public interface IAsyncData : Tobii.Interaction.Model.IAsyncData
    {
        bool TryGetResultCode(out Tobii.EyeX.Framework.ResultCode resultCode);
    }

    public class PropertyBag : Tobii.Interaction.Model.PropertyBag
    {
    }

    public class StateBag : Tobii.Interaction.Model.StateBag
    {
    }
}
