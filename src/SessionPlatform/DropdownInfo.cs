/// <summary>
/// The value of a dropdown parameter.
/// </summary>
public class DropdownInfo
{
    public int IndexSelected;
}
