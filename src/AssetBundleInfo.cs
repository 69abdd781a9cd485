/// <summary>
/// One asset bundle of the update list: its address, version, checksum, name (the file name
/// without extension), size in bytes, when it is applied, and the language codes it is for (null
/// for every language).
/// </summary>
public class AssetBundleInfo
{
	public string url;
	public int version;
	public uint crc;
	public string name;
	public long size;
	public UpdatePhase updatePhase;
	public string[] languages;
}
