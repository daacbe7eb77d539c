/*
 * Defines six gizmo kinds, numbered by declaration order: Ability zero through Other five.
 */
namespace ALRIVIK.Spellbook
{
	public enum MagicBookGizmoKind
	{
		Ability,
		Verb,
		Target,
		Toggle,
		Action,
		Other
	}
}
