// Stand-in for the host's library Ixvera.IFace.Proxy (the maker's, served by no registry): the
// module imports the namespace and names nothing from it.
namespace Ixvera.IFace.Proxy
{
}
