// Stand-in for the front program's plug-in API (Resto.Front.Api): only the members that the plug-in calls.
using System;

namespace Resto.Front.Api.Exceptions
{
    public class EntityAlreadyInUseException : Exception
    {
    }

    public class EntityModifiedException : Exception
    {
    }

    public class EntityUsingException : Exception
    {
    }
}
