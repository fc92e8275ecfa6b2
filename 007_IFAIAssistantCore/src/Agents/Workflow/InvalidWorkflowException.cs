/*
 * Message-only exception. Because it derives from InvalidOperationException, handlers catching
 * that type also catch it.
 */
using System;

namespace IF.AI.Assistant.Core.Agents.Workflow;

public sealed class InvalidWorkflowException : InvalidOperationException
{
    public InvalidWorkflowException(string message) : base(message) { }
}
