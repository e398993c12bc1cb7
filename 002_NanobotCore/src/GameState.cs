/*
 * Runs one two-player duel: turn order, the phase cycle inside each turn, card placement, attacks
 * and win detection. Each player action has a Validate method that returns a message or null, and
 * an action method that calls it and throws InvalidOperationException with that message key.
 * Callers can therefore show the reason before acting. NextPhase drives Preparation, Battle and
 * End. After the second turn of a round, FinishTurn advances the round, expires modifiers, clears
 * temporary reductions and recomputes who goes first. Effects fired by destruction in combat are
 * queued as messages, and TakeEvents hands them out once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nanobot.Core
{
    public sealed class GameState
    {
        public PlayerState[] Players { get; }
        public int Round { get; private set; }
        public Phase Phase { get; private set; }
        public bool GameOver { get; private set; }
        /// <summary>
        /// -1 means no winner yet, or a draw once GameOver is set.
        /// </summary>
        public int WinnerIndex { get; private set; } = -1;

        /// <summary>
        /// Holds the two player indices in turn order for the current round; _turnInRound (0 or 1)
        /// selects which of them is active.
        /// </summary>
        private int[] _order;
        private int _turnInRound;
        /// <summary>
        /// Messages collected since the last TakeEvents call.
        /// </summary>
        private readonly List<Msg> _events = new List<Msg>();

        public GameState(PlayerState first, PlayerState second)
        {
            Players = new[] { first, second };
            Round = 1;
            // ComputeOrder sees _order as null here, so a full tie in income and rank puts player
            // 0 first.
            _order = ComputeOrder();
            _turnInRound = 0;
            // StartTurn grants the first player's bot income at once, so the game opens in
            // Preparation with bots ready.
            StartTurn();
        }

        public int ActiveIndex => _order[_turnInRound];
        public PlayerState Active => Players[ActiveIndex];
        /// <summary>
        /// With exactly two players, 1 - ActiveIndex is always the other one.
        /// </summary>
        public PlayerState Opponent => Players[1 - ActiveIndex];

        /// <summary>Цената за поставяне. Вдигнатите карти струват повече.</summary>
        public static int CostOf(CardInstance card)
        {
            CardDefinition def = card.Definition;
            int placeCost = def.Type == CardType.Hero ? 2 : 1;
            // Leveled cards add one placement unit per full 10 levels. A level 25 Hero costs
            // BotCost + (25 / 10) × 2 = BotCost + 4, while a level 9 Combat card costs just
            // BotCost.
            int extra = LevelGrowth.HasLevels(def.Type) ? (card.Level / 10) * placeCost : 0;
            return def.BotCost + extra;
        }

        /// <summary>
        /// Combat and Hero go to the front row and Shooter and Mage to the middle row. Every other
        /// type, including BotStation and Magic, goes to the back row.
        /// </summary>
        public static Row RowFor(CardType type)
        {
            switch (type)
            {
                case CardType.Combat:
                case CardType.Hero: return Row.Front;
                case CardType.Shooter:
                case CardType.Mage: return Row.Middle;
                default: return Row.Back;
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure is returned, so a game-over or
        /// wrong-phase message hides the rest. Bot stations cost nothing but are limited to one per
        /// turn. Every other type needs at least CostOf bots.
        /// </summary>
        public Msg ValidatePlace(CardInstance card, int index)
        {
            if (GameOver) return new Msg("err.game_over");
            if (Phase != Phase.Preparation) return new Msg("err.place.wrong_phase");
            if (index < 0 || index >= PlayerState.SlotsPerRow) return new Msg("err.no_slot");
            CardType type = card.Definition.Type;
            if (type == CardType.Field) return new Msg("err.place.field_unsupported");
            if (!Active.IsAvailable(card)) return new Msg("err.place.card_unavailable");
            Row row = RowFor(type);
            if (Active.SlotAt(row, index) != null) return new Msg("err.place.slot_taken");
            if (type == CardType.BotStation)
            {
                if (Active.StationPlacedThisTurn) return new Msg("err.place.one_station");
            }
            else
            {
                if (Active.Bots < CostOf(card)) return new Msg("err.place.not_enough_bots");
            }
            return null;
        }

        public FieldCard PlaceCard(CardInstance card, int index)
        {
            Msg problem = ValidatePlace(card, index);
            if (problem != null) throw new InvalidOperationException(problem.Key);

            CardType type = card.Definition.Type;
            Row row = RowFor(type);
            var fieldCard = new FieldCard(card, row, index);
            // Magic cards enter face down and all others face up.
            fieldCard.FaceDown = type == CardType.Magic;
            Active.SetSlot(row, index, fieldCard);
            // Mirrors the station rule in ValidatePlace: a station marks the turn instead of
            // spending bots.
            if (type == CardType.BotStation)
                Active.StationPlacedThisTurn = true;
            else
                Active.Bots -= CostOf(card);
            return fieldCard;
        }

        /// <summary>Доброволно махане от свои карти. Бот-станцията остава до края на играта.</summary>
        public bool CanRemoveVoluntarily(FieldCard card) => card.Type != CardType.BotStation;

        /// <summary>Махане от ефект - в гробището. Без карти, които нанасят щети, губиш.</summary>
        public void RemoveByEffect(PlayerState owner, FieldCard card)
        {
            // Unlike removal in combat, this checks for game end right away, because losing the
            // last damage dealer can end the game.
            owner.SetSlot(card.Row, card.Index, null);
            owner.Graveyard.Add(card.Card);
            CheckGameOver();
        }

        public int AttackValue(FieldCard card, bool isAttacking = false)
        {
            CardDefinition def = card.Card.Definition;
            StatBreakdown b = StatCalculator.Compute(Stat.Attack, def.BaseAttack, card.Card.AttackLevelBonus, card.Modifiers, isAttacking);
            // Temporary reductions from this round's combat are subtracted after modifiers, and
            // the result is clamped at 0.
            return Math.Max(0, b.Final - card.TempAttackReduction);
        }

        public int DefenseValue(FieldCard card)
        {
            CardDefinition def = card.Card.Definition;
            StatBreakdown b = StatCalculator.Compute(Stat.Defense, def.BaseDefense, card.Card.DefenseLevelBonus, card.Modifiers, false);
            return Math.Max(0, b.Final - card.TempDefenseReduction);
        }

        public Msg ValidateAttack(FieldCard attacker, FieldCard target)
        {
            if (GameOver) return new Msg("err.game_over");
            if (Phase != Phase.Battle) return new Msg("err.attack.wrong_phase");
            // Checks game state, phase, ownership, attack position and one attack per turn, in
            // that order. Back-row cards can never attack.
            if (!Active.FieldCards.Contains(attacker)) return new Msg("err.attack.not_yours");
            if (attacker.Position != Position.Attack) return new Msg("err.attack.in_defense");
            if (attacker.HasAttacked) return new Msg("err.attack.already");
            if (attacker.Row == Row.Back) return new Msg("err.attack.cannot");

            bool opponentHasCombat = Opponent.HasCombatCardsOnField;
            // A null target means a direct attack on the opponent's life. Targeting allows it
            // depending on whether the opponent still has Combat or Hero cards out.
            if (target == null)
            {
                if (!Targeting.CanAttackLife(attacker.Type, opponentHasCombat))
                    return new Msg("err.attack.no_life");
                return null;
            }

            if (!Opponent.FieldCards.Contains(target)) return new Msg("err.attack.target_not_enemy");
            if (!Targeting.CanAttackCard(attacker.Type, target.Type, opponentHasCombat))
                return new Msg("err.attack.cannot_hit");
            return null;
        }

        public CombatResult Attack(FieldCard attacker, FieldCard target)
        {
            Msg problem = ValidateAttack(attacker, target);
            if (problem != null) throw new InvalidOperationException(problem.Key);

            // HasAttacked is set before resolution, so it stays set even if the attacker is
            // destroyed.
            int attack = AttackValue(attacker, true);
            attacker.HasAttacked = true;
            // Both owners are captured once, so the life, graveyard and effect calls below name
            // the right player.
            PlayerState attackerOwner = Active;
            PlayerState defenderOwner = Opponent;

            CombatResult result;
            if (target == null)
            {
                int damage = CombatResolver.ResolveDirectAttack(attack);
                defenderOwner.Life -= damage;
                result = new CombatResult(CombatOutcome.NoEffect, damage, 0, 0);
            }
            else
            {
                // A target in attack position defends with its attack value, otherwise with its
                // defense value. The same choice decides which temporary reduction grows below.
                int defenderValue = target.Position == Position.Attack ? AttackValue(target, false) : DefenseValue(target);
                result = CombatResolver.ResolveCardAttack(attack, target.Position, defenderValue);
                defenderOwner.Life -= result.DamageToDefenderPlayer;
                attackerOwner.Life -= result.DamageToAttackerPlayer;

                // The reduction lasts until the round ends, when FinishTurn resets both reduction
                // fields to zero.
                if (result.TargetReduction > 0)
                {
                    if (target.Position == Position.Attack) target.TempAttackReduction += result.TargetReduction;
                    else target.TempDefenseReduction += result.TargetReduction;
                }

                bool targetGone = result.Outcome == CombatOutcome.TargetDestroyed || result.Outcome == CombatOutcome.BothDestroyed;
                bool attackerGone = result.Outcome == CombatOutcome.AttackerDestroyed || result.Outcome == CombatOutcome.BothDestroyed;

                // Both cards leave the field before any OnDestroyed effect fires. FireDestroyed's
                // check that the destroyer is still on its owner's field therefore skips effects
                // aimed at a card destroyed in the same exchange.
                if (targetGone) SendToGraveyard(defenderOwner, target);
                if (attackerGone) SendToGraveyard(attackerOwner, attacker);
                if (targetGone) FireDestroyed(target, attacker, attackerOwner);
                if (attackerGone) FireDestroyed(attacker, target, defenderOwner);
            }

            // A Shooter that survives its attack is forced into defense and locked. At its owner's
            // next StartTurn it is unlocked and returned to attack.
            if (attacker.Type == CardType.Shooter && attackerOwner.FieldCards.Contains(attacker))
            {
                attacker.Position = Position.Defense;
                attacker.ShotLocked = true;
            }
            // Runs after every attack, direct ones included, so life at or below zero ends the
            // game at once.
            CheckGameOver();
            return result;
        }

        /// <summary>Събитията от последните ходове за показване на съперника. След повикването празно.</summary>
        public IReadOnlyList<Msg> TakeEvents()
        {
            // The list is copied before clearing, so the returned array is unaffected by later
            // events.
            Msg[] snapshot = _events.ToArray();
            _events.Clear();
            return snapshot;
        }

        /// <summary>Ефектите, заложени на БИТАТА карта с тригер "унищожена" и цел "унищожилият".</summary>
        private void FireDestroyed(FieldCard destroyed, FieldCard destroyer, PlayerState destroyerOwner)
        {
            // Only effects that trigger on destruction, target the destroyer and modify a stat are
            // applied. Each one becomes a modifier on the destroyer plus a skill event.
            foreach (EffectDefinition e in destroyed.Card.Definition.Effects)
            {
                if (e.Trigger != EffectTrigger.OnDestroyed) continue;
                if (e.Target != EffectTarget.Destroyer || destroyer == null) continue;
                if (!destroyerOwner.FieldCards.Contains(destroyer)) continue;
                if (e.Action != EffectAction.ModifyStat) continue;

                var source = new Msg("effect.source", destroyed.Card.Definition);
                // A duration of 0 or less lasts the whole duel. Otherwise the modifier covers the
                // current round onward: with Round 3 and 2 rounds, expiresAt is 3 + 2 - 1 = 4.
                int expiresAt = e.DurationRounds <= 0 ? int.MaxValue : Round + e.DurationRounds - 1;
                destroyer.Modifiers.Add(new StatModifier(e.Stat, e.Kind, e.Value, source, expiresAt));
                _events.Add(new Msg("event.skill", source, destroyer.Card.Definition, Describe(e)));
            }
        }

        /// <summary>Описанието на ефекта за играча.</summary>
        private static Msg Describe(EffectDefinition effect)
        {
            // The @ prefix makes Loc.Resolve translate the stat name as a key.
            string stat = effect.Stat == Stat.Attack ? "@stat.attack" : "@stat.defense";
            Msg duration = DurationText(effect.DurationRounds);
            if (effect.Kind == ModifierKind.Multiply)
                return new Msg("effect.multiply", stat, effect.Value, duration);
            // A negative additive value is passed to the loss message as its positive amount, so
            // -20 is shown as a loss of 20.
            return effect.Value >= 0
                ? new Msg("effect.gain", effect.Value, stat, duration)
                : new Msg("effect.lose", -effect.Value, stat, duration);
        }

        public static Msg DurationText(int durationRounds)
        {
            // Matches the expiry rule in FireDestroyed: 0 or less means the whole duel.
            if (durationRounds <= 0) return new Msg("duration.duel");
            if (durationRounds == 1) return new Msg("duration.round");
            if (durationRounds == 2) return new Msg("duration.two_rounds");
            return new Msg("duration.rounds", durationRounds);
        }

        /// <summary>
        /// Position changes are allowed only in the End phase and once per card per turn. They are
        /// never allowed for back-row cards or shot-locked Shooters.
        /// </summary>
        public Msg ValidateChangePosition(FieldCard card)
        {
            if (GameOver) return new Msg("err.game_over");
            if (Phase != Phase.End) return new Msg("err.pos.wrong_phase");
            if (!Active.FieldCards.Contains(card)) return new Msg("err.pos.not_yours");
            if (card.Row == Row.Back) return new Msg("err.pos.no_position");
            if (card.HasChangedPosition) return new Msg("err.pos.already");
            if (card.ShotLocked) return new Msg("err.pos.shot_locked");
            return null;
        }

        public void ChangePosition(FieldCard card)
        {
            Msg problem = ValidateChangePosition(card);
            if (problem != null) throw new InvalidOperationException(problem.Key);
            card.Position = card.Position == Position.Attack ? Position.Defense : Position.Attack;
            card.HasChangedPosition = true;
        }

        /// <summary>Следващ етап в реда Подготовка → Битка → Край → (смяна на играч) → Подготовка.</summary>
        public void NextPhase()
        {
            if (GameOver) throw new InvalidOperationException("Играта е свършила.");
            switch (Phase)
            {
                case Phase.Preparation:
                    // Round 1 goes straight from Preparation to End, so neither player can attack
                    // in the opening round.
                    Phase = Round == 1 ? Phase.End : Phase.Battle;
                    break;
                case Phase.Battle:
                    Phase = Phase.End;
                    break;
                default:
                    // From End, FinishTurn hands over the turn, and StartTurn resets Phase to
                    // Preparation.
                    FinishTurn();
                    break;
            }
        }

        private void FinishTurn()
        {
            // Unspent bots are lost when the turn ends unless the player keeps them.
            if (!Active.KeepUnusedBots) Active.Bots = 0;
            _turnInRound++;
            // The round closes only after both players have had a turn.
            if (_turnInRound == 2)
            {
                int endedRound = Round;
                Round++;
                _turnInRound = 0;
                // Modifiers whose last round was the one just ended are removed from every deck
                // card. Duel-long ones carry int.MaxValue and stay.
                foreach (PlayerState player in Players)
                    foreach (CardInstance card in player.Deck)
                        card.Modifiers.RemoveAll(m => m.ExpiresAfterRound <= endedRound);
                // Temporary combat reductions are reset on every field card of both players.
                foreach (PlayerState player in Players)
                    foreach (FieldCard f in player.FieldCards)
                    {
                        f.TempAttackReduction = 0;
                        f.TempDefenseReduction = 0;
                    }
                // The order is recomputed each round, since bot income changes as stations are
                // placed.
                _order = ComputeOrder();
            }
            StartTurn();
        }

        /// <summary>
        /// Prepares only the active player: the station flag, bot income and per-card turn flags.
        /// The other player's cards keep their flags until that player's own turn.
        /// </summary>
        private void StartTurn()
        {
            Phase = Phase.Preparation;
            PlayerState player = Active;
            player.StationPlacedThisTurn = false;
            player.Bots += player.BotIncome;
            foreach (FieldCard card in player.FieldCards)
            {
                card.HasAttacked = false;
                card.HasChangedPosition = false;
                if (card.ShotLocked)
                {
                    card.ShotLocked = false;
                    card.Position = Position.Attack;
                }
            }
        }

        /// <summary>
        /// Higher bot income goes first. With equal income the higher Rank goes first, and on a
        /// full tie the previous order is kept. Example: incomes 2 and 3 put player 1 first.
        /// </summary>
        private int[] ComputeOrder()
        {
            int income0 = Players[0].BotIncome;
            int income1 = Players[1].BotIncome;
            bool zeroFirst;
            if (income0 != income1)
                zeroFirst = income0 > income1;
            else if (Players[0].Rank != Players[1].Rank)
                zeroFirst = Players[0].Rank > Players[1].Rank;
            else
                zeroFirst = _order == null || _order[0] == 0; // при пълно равенство редът не се мени
            return zeroFirst ? new[] { 0, 1 } : new[] { 1, 0 };
        }

        /// <summary>
        /// Same removal as RemoveByEffect but without the game-end check, which Attack runs once at
        /// its end.
        /// </summary>
        private void SendToGraveyard(PlayerState owner, FieldCard card)
        {
            owner.SetSlot(card.Row, card.Index, null);
            owner.Graveyard.Add(card.Card);
        }

        /// <summary>Проверка след ефект, който е махнал карта от полето.</summary>
        public void RecheckGameOver() => CheckGameOver();

        /// <summary>
        /// A player loses when Life is at or below 0 or when no deck card outside the graveyard can
        /// deal damage. If both lose at once, the game is a draw with WinnerIndex -1.
        /// </summary>
        private void CheckGameOver()
        {
            bool zeroLost = Players[0].Life <= 0 || !Players[0].HasDamageDealers;
            bool oneLost = Players[1].Life <= 0 || !Players[1].HasDamageDealers;
            if (!zeroLost && !oneLost) return;
            GameOver = true;
            WinnerIndex = zeroLost && oneLost ? -1 : (zeroLost ? 1 : 0);
        }
    }
}
