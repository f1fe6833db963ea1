/*
 * Keeps the party's character list, records the equipment and characters it has known, and builds
 * filtered read-only views of the list. Each view is rebuilt on every access, so callers get a
 * snapshot that later changes don't affect. Adding a character also records it as known, and
 * removing it leaves that record in place. The squad can open the ending dialog when no hero is
 * left standing, and it can teleport heroes into a small formation around a point.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections.ObjectModel;
using System.Linq;

public class Squad {
	/// <summary>
	/// Master list; every view below is derived from it.
	/// </summary>
	[SerializeField]
	List<CharacterEntity> _characters = new List<CharacterEntity>();

	[SerializeField]
	ItemsPool items;

    [SerializeField]
    HashSet<Balance.Equipment> knownEquipment = new HashSet<Balance.Equipment>();
    public HashSet<Balance.Equipment> KnownEquipment {  get { return knownEquipment; } }

    [SerializeField]
    HashSet<CharacterEntity> knownCharacters = new HashSet<CharacterEntity>();
    public HashSet<CharacterEntity> KnownCharacters { get { return knownCharacters; } }

    /// <summary>
    /// Created on first access, constructed with int.MaxValue, when no pool was assigned.
    /// </summary>
    public ItemsPool Items {  get {
            if (items == null)
                items = new ItemsPool(int.MaxValue);
            return items; }
    }

	public ReadOnlyCollection<CharacterEntity> Characters {
		// Leaves out characters that are still appearing.
		get { return _characters.FindAll(c=>!c.Appearing).AsReadOnly(); }
	}
	public ReadOnlyCollection<CharacterEntity> Heroes {
		get {
            // Unlike Characters, this view keeps heroes that are still appearing.
            return _characters.FindAll(entity => entity.Instance is Hero).AsReadOnly();
		}
	}
	public ReadOnlyCollection<CharacterEntity> CharactersExceptHeroes {
		get { 
            // Except uses default equality and also removes duplicates from the result.
            return Characters.Except(Heroes).ToList().AsReadOnly();
        }
    }

    public ReadOnlyCollection<ITaskHolder> HeroesAsHolders {
        get {
            // Same filter as Heroes, with each entity cast to ITaskHolder.
            return _characters.FindAll(entity => entity.Instance is Hero)
                .ConvertAll(entity => entity as ITaskHolder).AsReadOnly();
        }
    }

    public void CheckGameOver(CharacterEntity except = null) {
		// A hero counts as standing if it is not fallen or its state is Disappear, and it is not
		// the excepted entity. The ending dialog opens when no hero counts.
		if (Heroes.Count(character => (!character.Instance.IsFallen || character.Instance.CurrentState == CharacterState.StateType.Disappear) && character != except)==0)
		{
            SceneObj<GamePanel>.SceneInstance.ShowEndingDialog ();
		}

	}

	public void AddCharacter (CharacterEntity c) {
		// Duplicates are ignored. Because knownCharacters is a set, a character that is removed
		// and re-added is still recorded once.
		if (!_characters.Contains (c))
        {
            _characters.Add (c);
            knownCharacters.Add(c);
        }
	}

	public void RemoveCharacter (CharacterEntity c) {
		_characters.Remove (c);
	}

    public void RemoveAnomaliesAnyway()
    {
        // Removes every appearing character and every NPC.
        _characters.RemoveAll(c => c.Appearing || c.Instance is NPC);
    }

    public void TeleportHeroesTo(Vector3 pos, bool onlyAlive = false)
    {
        int i = 0;
        // Reads heroes from R.game.world.squad rather than from this instance.
        foreach (var hero in R.game.world.squad.Heroes)
        {
            if (onlyAlive && hero.Instance.IsFallen)
                continue;
            // The counter advances only for heroes that are placed, so skipped fallen heroes don't
            // use up a formation slot.
            i++;
            var agent = hero.Instance.Agent;
            float angle = UnityEngine.Random.value * 2 * Mathf.PI;
            // Adds jitter in a random direction at a distance of two agent radii; a radius of 0.5
            // gives an offset of length 1.
            Vector3 offset = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * (agent.radius * 2);
            // Only the first three placed heroes get a slot: back-left, front and back-right, each
            // shifted by half a unit. Any further heroes are not moved.
            switch (i)
            {
                case 1:
                    hero.Instance.TeleportTo(offset + pos + Vector3.back / 2 + Vector3.left / 2, true);
                    break;
                case 2:
                    hero.Instance.TeleportTo(offset + pos + Vector3.forward / 2, true);
                    break;
                case 3:
                    hero.Instance.TeleportTo(offset + pos + Vector3.back / 2 + Vector3.right / 2, true);
                    break;
            }
        }
    }
}
