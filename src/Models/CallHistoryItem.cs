namespace Models
{
    public class CallHistoryItem
    {
    }
}
