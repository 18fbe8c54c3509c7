namespace SYROFEN
{
    /// <summary>
    /// The code that starts each packet between the clients and the server.
    /// </summary>
    public enum CommandType
    {
        STARTANIM = 4,
        LOCK = 5,
        UNLOCK = 6,
        TRANSFORM = 7
    }
}
