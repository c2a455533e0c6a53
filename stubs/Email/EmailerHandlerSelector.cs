// Stand-in for the maker's shared library TORRADOR.Library, which can't be had: chooses the emailer
// that the container hands to the tasks.
using System;
using System.Linq;
using Castle.MicroKernel;

namespace TORRADOR.Library.Email.CastleIOC
{
    /// <summary>
    /// Of the registered IEmailer components, picks the first whose own dependencies can all be met.
    /// </summary>
    public class EmailerHandlerSelector : IHandlerSelector
    {
        public bool HasOpinionAbout(string key, Type service)
        {
            return service == typeof(IEmailer);
        }

        public IHandler SelectHandler(string key, Type service, IHandler[] handlers)
        {
            return handlers.FirstOrDefault(h => h.CurrentState == HandlerState.Valid);
        }
    }
}
