/*
 * Fluent builder that stores a Kernel through WithKernel and wraps it in a SemanticKernelBackend
 * on Build, so WithKernel must be called first.
 */
using System;
using IF.AI.Assistant.Abstractions;
using Microsoft.SemanticKernel;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Backend.SemanticKernel
{
    public sealed class SemanticKernelBackendBuilder
    {
        private Kernel _kernel;

        public SemanticKernelBackendBuilder WithKernel(Kernel kernel)
        {
            _kernel = kernel ?? throw new ArgumentNullException(nameof(kernel));
            return this;
        }

        public IAssistantBackend Build()
        {
            // WithKernel already rejects null, so this only catches Build being called before
            // WithKernel.
            if (_kernel is null)
            {
                throw new System.InvalidOperationException("Kernel not configured. Call WithKernel() before Build(). Use Provider.Azure or build a Kernel with the desired connector.");
            }

            return new SemanticKernelBackend(_kernel);
        }
    }
}
