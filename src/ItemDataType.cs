/// <summary>
/// Item kinds. ItemIcon turns each name into a locale id such as "item.shield".
/// </summary>
public enum ItemDataType
{
    shield,
    wing,
    magnet
}
