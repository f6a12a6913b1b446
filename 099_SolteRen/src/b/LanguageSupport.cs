using SolteRen;

namespace b
{
}
