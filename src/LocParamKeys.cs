/// <summary>
/// Shared string keys kept as static fields. Each value matches its field name except the two
/// MEMORB fields, which use shorter MEM_ forms.
/// </summary>
public static class LocParamKeys
{
	public static string THORN_INTENSITY = "THORN_INTENSITY";
	public static string THORN_DAMAGE = "THORN_DAMAGE";
	public static string BUFF_AMOUNT = "BUFF_AMOUNT";
	public static string MULTIBALL_LEVEL = "MULTIBALL_LEVEL";
	public static string MEMORB_DAMAGE = "MEM_DMG";
	public static string MEMORB_DAMAGE_TOTAL = "MEM_DMG_TOTAL";
	public static string MULTIHIT_LEVEL = "MULTIHIT_LEVEL";
	public static string SHUFFLE_HITS = "SHUFFLE_HITS";
}
