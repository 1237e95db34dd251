/*
 * Builds a CardInstance from a definition, either with fresh state or, when copyStateFrom is
 * given, from that state's CloneAsNewCard result paired with the definition.
 */
using UnityEngine;

namespace LostFaces
{
    public static class CardFactory
    {
        public static CardInstance CreateInstance(CardDefinition definition, CardState copyStateFrom = null)
        {
            if (copyStateFrom == null)
                return new CardInstance(definition);

            return new CardInstance(copyStateFrom.CloneAsNewCard(), definition);
        }
    }
}
