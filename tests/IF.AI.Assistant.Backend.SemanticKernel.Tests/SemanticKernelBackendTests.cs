/*
 * Runs the shared BackendTests on a Semantic Kernel backend wrapping a kernel whose Azure OpenAI
 * chat service targets the local server; the tool goes out as "Tools-echo".
 */
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Backend.SemanticKernel;
using IF.AI.Assistant.Tests;
using Microsoft.SemanticKernel;

namespace IF.AI.Assistant.Backend.SemanticKernel.Tests;

public class SemanticKernelBackendTests() : BackendTests("Tools-echo")
{
    protected override IAssistantBackend Backend() => new SemanticKernelBackendBuilder()
        .WithKernel(Kernel.CreateBuilder().AddAzureOpenAIChatCompletion("stand-in", LlmStandIn.BaseUrl, "key").Build())
        .Build();
}
