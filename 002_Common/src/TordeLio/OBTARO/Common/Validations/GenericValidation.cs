/*
 * Declares an empty class, internal by default, with no members.
 */
namespace TordeLio.OBTARO.Common.Validations
{
    class GenericValidation
    {
    }
}
