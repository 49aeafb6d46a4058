using System;

namespace TordeLio.OBTARO.BL.Interfaces
{
    /// <summary>
    /// Retry policy
    /// </summary>
    public interface IRetryPolicy
    {
        /// <summary>
        /// Executes the specified operation.
        /// </summary>
        /// <param name="operation">The operation to retry.</param>
        void Execute(Action operation);

        /// <summary>
        /// Executes the specified operation.
        /// </summary>
        /// <typeparam name="TResult">The type of the t result.</typeparam>
        /// <param name="operation">The operation to retry.</param>
        /// <returns>The result of the operation.</returns>
        TResult Execute<TResult>(Func<TResult> operation);
    }
}
