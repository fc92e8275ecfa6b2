/*
 * Runs the shared BackendTests on the Agent Framework backend, where the tool keeps its name
 * "echo".
 */
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Tests;

namespace IF.AI.Assistant.Backend.AgentFramework.Tests;

public class AgentFrameworkBackendTests() : BackendTests("echo")
{
    protected override IAssistantBackend Backend() =>
        new AgentFrameworkBackendBuilder().WithAzureOpenAI("stand-in", LlmStandIn.BaseUrl, "key").Build();
}
