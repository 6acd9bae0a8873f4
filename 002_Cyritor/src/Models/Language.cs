/*
 * The language passed to Setting and exposed as IAppMain.Language.
 */
namespace Cyritor.Models
{
    public enum Language { English, German }
}
