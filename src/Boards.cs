using UnityEngine;
using UnityEngine.UI;

namespace BoardRoles
{
}
