/*
 * Base for scenario entries; ScenarioService sets the first and last flags.
 */
namespace GameKit {
using UnityEngine;

public abstract class Paragraph {
	public bool IsFirst;
	public bool IsLast;
}
}
