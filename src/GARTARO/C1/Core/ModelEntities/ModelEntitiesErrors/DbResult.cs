/*
 * Outcomes of a database operation: success, failure, recoverable failure, or cancellation.
 */
namespace GARTARO.C1.Core.ModelEntities.ModelEntitiesErrors
{
    public enum DbResult
    {
        Success,
        Failure,
        RecoverableFailure,
        Cancelled
    }
}
