// Stand-in for the Revit API (Autodesk.Revit.Exceptions) used by the CyritorRevit add-in; in memory, no rendering.
using System;

namespace Autodesk.Revit.Exceptions;

public class ArgumentOutOfRangeException : Exception
{
    public ArgumentOutOfRangeException(string message) : base(message) { }
}

public class ArgumentsInconsistentException : Exception
{
    public ArgumentsInconsistentException(string message) : base(message) { }
}

public class OperationCanceledException : Exception
{
    public OperationCanceledException(string message) : base(message) { }
}

public class InternalException : Exception
{
    public InternalException(string message) : base(message) { }
}
