/*
 * Distinguishes text parts from image parts in multimodal user input.
 */
namespace IF.Assistant.Abstractions;

public enum ContentPartType
{
    Text,
    Image
}
