/*
 * Option attribute whose constructor only forwards its option, hint, description and examples to
 * the shared base.
 */
namespace Alvovio.CCS.Common.CLI.Attributes
{
    public class RequiredOptionAttribute : BaseOptionAttribute
    {
        public RequiredOptionAttribute(string option, string valueHint, string description, params string[] args)
            : base(option, valueHint, description, args)
        { }
    }
}
