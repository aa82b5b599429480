namespace DORDEBEX_Core.BaseRepository
{
    /// <summary>
    /// The unit of work of the repositories; AGVjob only holds a field of this type.
    /// </summary>
    public interface IUnitOfWorkManage
    {
    }
}
