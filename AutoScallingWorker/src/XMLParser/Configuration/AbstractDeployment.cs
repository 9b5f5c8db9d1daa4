/*
 * An empty abstract base class with no members of its own.
 */
using System.Security.Cryptography.X509Certificates;
namespace XMLParser.Configuration
{
    public abstract class AbstractDeployment
    {

    }
}
