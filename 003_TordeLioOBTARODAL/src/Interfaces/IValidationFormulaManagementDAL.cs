namespace TordeLio.OBTARO.DAL.Interfaces
{
    /// <summary>
    /// Marks the validation formula data access class. Its members are static, so nothing is
    /// called through this interface.
    /// </summary>
    public interface IValidationFormulaManagementDAL
    {
    }
}
