using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using IF.AI.Assistant.Core.Polyfills;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Activity;
using IF.AI.Assistant.Abstractions.FileSystem;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.AI.Assistant.Core.Tools
{
    /// <summary>
    /// Parameters for the Edit tool.
    /// </summary>
    public sealed class EditParams
    {
        /// <summary>
        /// Path to the file to edit.
        /// </summary>
        [Required]
        [Description("Path to file to edit")]
        public string Path { get; set; } = null!;

        /// <summary>
        /// Text to replace (must be unique unless ReplaceAll is true).
        /// </summary>
        [Required]
        [Description("Text to find and replace (must be unique unless ReplaceAll=true)")]
        public string OldString { get; set; } = null!;

        /// <summary>
        /// Replacement text (can be empty to delete).
        /// </summary>
        [Required]
        [Description("Replacement text (can be empty to delete)")]
        public string NewString { get; set; } = null!;

        /// <summary>
        /// If true, replace all occurrences. Default: false.
        /// </summary>
        [Description("Replace all occurrences (default: false)")]
        public bool ReplaceAll { get; set; }
    }
}
