// Stand-in for the AutoCAD .NET API (host not available here).
using System;

namespace Autodesk.AutoCAD.Runtime;

/// <summary>Why an operation of the stand-in failed; the exception message is "e" + the name.</summary>
public enum ErrorStatus
{
    OK,
    KeyNotFound,
    DuplicateRecordName,
    InvalidInput,
    NullObjectId,
    UnknownHandle,
    WasErased,
    OnLockedLayer,
    CannotBeErasedByCaller,
    NotInDatabase,
    AlreadyInDb,
    WrongDatabase,
    WrongObjectType,
    InvalidExtents,
    NoDatabase,
    FileNotFound,
    FilerError,
}

/// <summary>The error the host's API throws.</summary>
public class Exception : System.Exception
{
    public Exception(ErrorStatus errorStatus) : this(errorStatus, "e" + errorStatus) { }

    public Exception(ErrorStatus errorStatus, string message) : base(message) { }
}

/// <summary>Marks a method as the command of the given name.</summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public sealed class CommandMethodAttribute : Attribute
{
    public CommandMethodAttribute(string globalName) => GlobalName = globalName;

    public string GlobalName { get; }
}

internal static class Errors
{
    internal static Exception New(ErrorStatus status, string? detail = null) =>
        detail == null ? new Exception(status) : new Exception(status, $"e{status}: {detail}");
}
