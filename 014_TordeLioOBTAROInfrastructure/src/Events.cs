using Microsoft.Practices.Prism.Events;

namespace TordeLio.OBTARO.Infrastructure
{
    /// <summary>
    /// The name of the current view, shown in the Shell header.
    /// </summary>
    public class HeaderNameEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// The signed-in user's name, shown in the Shell header.
    /// </summary>
    public class UserNameEvent : CompositePresentationEvent<string>
    {
    }
}
