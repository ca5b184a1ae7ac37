// Stand-in for the SUT.PrintEngine package, which no registry serves: the table definition that
// the table paginators carry. The program only hands it from one paginator to the next, so it
// has no members.
namespace SUT.PrintEngine.Utils
{
    public class PrintTableDefination
    {
    }
}
