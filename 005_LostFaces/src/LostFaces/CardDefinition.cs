/*
 * Holds the authored data for one card as a Unity asset, created from the editor's Create menu. It
 * carries identity and text, classification enums, base cost, health and attack, rarity and
 * artwork, plus aura, ability and cost-decay objects. CardFactory builds CardInstance objects from
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LostFaces
{
    [CreateAssetMenu(menuName = "Card Definition")]
    public class CardDefinition : ScriptableObject
    {
        /// <summary>
        /// Fixed Id strings for three specific cards, kept as constants so code can compare them
        /// against Id.
        /// </summary>
        public const string PlayerCardId = "player";
        public const string RitualStoneId = "ritual_stone";
        public const string SpectralImageId = "spectral_image";

        [SerializeField]
        public string Id;
        [SerializeField]
        public string DisplayName;
        [SerializeField, TextArea]
        public string Description;
        [SerializeField]
        public CardType Type;
        [SerializeField]
        public CardCostType CostType;
        [SerializeField]
        public CardSchool School;
        [SerializeField]
        public CardTribe Tribe;
        [SerializeField]
        public bool SpawnsOnAllyBoard;
        [SerializeField]
        public bool CanPlayCardOnTop;
        [SerializeField]
        public int BaseCost;
        [SerializeField]
        public int BaseHealth;
        [SerializeField]
        public int BaseAttack;
        [SerializeField]
        public RarityTier Rarity;
        [SerializeField]
        public Sprite Artwork;
        
        [SerializeReference] 
        public IAura Aura;
        
        /// <summary>
        /// SerializeReference lets Unity store each entry with its own concrete subclass, such as
        /// ReactiveAbility or SelfAbility, and lets Aura hold whatever IAura implementation was
        /// assigned.
        /// </summary>
        [SerializeReference]
        public List<AbilityDefinition> Abilities;
        
        [SerializeReference]
        public CostDecayDefinition CostDecay;

        [SerializeField]
        public float ChannelSeconds;
        [SerializeField]
        public float ChargeSeconds;
    }
}
