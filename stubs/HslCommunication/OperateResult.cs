// Stand-in for HslCommunication's OperateResult: only the member AlbeRo reads.
namespace HslCommunication
{
    public class OperateResult
    {
        public bool IsSuccess { get; set; }
    }
}
