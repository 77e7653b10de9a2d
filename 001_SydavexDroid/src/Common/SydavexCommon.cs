// Four renderers import Sydavex.Common; nothing of it is used, so the namespace is declared empty.
namespace Sydavex.Common
{
}
