/// <summary>
/// Carries one queued email's id, subject, recipient name and address.
/// </summary>
internal class EmailQueueItem
{
    public int Id { get; set; }
    public string Subject { get; set; }
    public string UserName { get; set; }
    public string Email { get; set; }
}
