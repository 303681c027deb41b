/// <summary>Base of the configuration sections read by ConfigApp.</summary>
public class XmlSection
{
}
