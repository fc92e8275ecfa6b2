/*
 * Holds an IConfiguration for later lookup and rejects null at construction with
 * ArgumentNullException.
 */
namespace IF.AI.Assistant.Core.Features;

using System;

using Microsoft.Extensions.Configuration;

internal class LLMConfigurationHolder
{
    public IConfiguration Configuration { get; }

    public LLMConfigurationHolder(IConfiguration configuration)
    {
        Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
    }
}
