// Stand-in for the Essential.* controls package (origin unknown, not served here): the app only imports the namespace
// Essential.Interfaces (PromocaoPage) and uses nothing from it; a namespace exists only with a type in it.
namespace Essential.Interfaces
{
    internal static class NamespaceOnly { }
}
