/*
 * Contract for sending a request and awaiting a response of a caller-chosen reference type.
 */
using System.Threading.Tasks;
using Tobii.EyeX.Model;

namespace Tobii.EyeX.Interaction.Tray.TobiiBackend
{
    public interface IClient
    {

        Task<TResponse> RequestData<TResponse>(RequestBase request) where TResponse : class;
    }
}
