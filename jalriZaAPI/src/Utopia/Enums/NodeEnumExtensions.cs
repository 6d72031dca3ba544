/*
 * IsTemplate is true for the four template node kinds and false for every other NodeEnum value.
 */
namespace jalriZa.API.Utopia.Enums
{
	public static class NodeEnumExtensions
	{
		public static bool IsTemplate(this NodeEnum nodeEnum)
		{
			return (nodeEnum == NodeEnum.TemplateLibrary) ||
				   (nodeEnum == NodeEnum.Template) ||
				   (nodeEnum == NodeEnum.TemplateFolder) ||
				   (nodeEnum == NodeEnum.TemplateFile);
		}
	}
}
