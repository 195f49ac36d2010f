using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using System.IO;

/// <summary>
/// This is where we track what you have unlocked.
/// Things can be unlocked through acheivments etc.
/// </summary>
public class UnlockDB
{
    /// <summary>
    /// We store types by bit flags that are retrievable from the UnlockableID.
    /// This is the mask used to retrieve that bit. @see GetUnlockTypeById
    /// </summary>
    public const int m_unlockableType_Mask = 0x7f000000;

    /// <summary>
    /// Here is a meta 'vehicleshell' entry that isnt accesslbe from the normal unlocksystem
    /// </summary>
    public const int m_unlockableType_VehicleShell = 0x01000000;

    /// <summary>
    /// @see m_unlockableType_VehicleShell
    /// </summary>
    public const int m_unlockableType_Level = 0x02000000;

    /// <summary>
    /// @see m_unlockableType_VehicleShell
    /// </summary>
    public const int m_unlockableType_Livery = 0x03000000;

    /// <summary>
    /// @see m_unlockableType_VehicleShell
    /// </summary>
    public const int m_unlockableType_Weapon = 0x04000000;

    /// <summary>
    /// We kind of rely on in-app purchases being uniquely identified by an 'int'.
    /// This may be extendable in the future.... but I don't know how. Shouldn't matter I don't think...
    /// So here is the definative list of I.A.P's
    /// Note : "Max" is needed for the "m_purchaseDB" because we use the enum directly as an index.
    /// </summary>
    public enum InAppPurchaseID
    {
        /// <summary>
        /// Values must stay contiguous from 0, because Load_PurchaseDB loops from 0 up to Max.
        /// Member names are hashed into saved purchases and used as keys in m_stringToIAPId, so
        /// renaming one invalidates existing purchases.
        /// </summary>
        None    = 0,
        GamePack1,
        Max
    };

    /// <summary>
    /// What we use to track what player has unlocked
    /// This should really be binary and not the default that goes up to the pulplic.
    /// I mean... string names? are you serious???
    /// </summary>
    public enum UnlockableID
    {
        // Note : 'None' should always be first in the list.
        // These values should not change as there could be 'save games' relying on them.
        None = 0,
        /// <summary>
        /// This alias shares the value 0 with None. It matches no type in GetUnlockTypeById and
        /// appears in no m_unlockableItems entry.
        /// </summary>
        INVALID_MAX_ID = None,
        /// <summary>
        /// This member has the mask value, 0x7f000000. Masking it with GetUnlockTypeById gives the
        /// mask itself, which matches none of the type constants.
        /// </summary>
        PrefixedTypeMask = m_unlockableType_Mask,

        // Base vehicles. Make sure these start at 0x01000000 
        HoverCar_A_ = m_unlockableType_VehicleShell,
        HoverCar_B_,
        HoverCar_Speed_,

        // Levels start at 0x02000000
        // These must be kept sequential. Tracks are a range of numbers in other parts.
        Level_Tutorial_A_ = m_unlockableType_Level,
        Level_Docklands_A_,
        Level_Docklands_B_,
        Level_DownTown_A_,
        Level_DownTown_B_,
        Level_DownTown_C_,
        Level_DownTown_D_,
        Level_DownTown_E_,
        Level_DownTown_F_,

        // These must always be the same, NEVER change them
        // Number them: vehicle_name_diffuse_liv#
        // Also, these values dictate the order in which they are displayed in the game.
        // Liveries start at 0x03000000
        //==================================================================================================
        HoverCar_A_Diffuse_Liv00 = m_unlockableType_Livery,
        HoverCar_A_Diffuse_Liv01,
        HoverCar_A_Diffuse_Liv02,
        HoverCar_A_Diffuse_Liv03,
        HoverCar_A_Diffuse_Liv04,
        HoverCar_A_Diffuse_Liv05,

        HoverCar_B_Diffuse_Liv00,
        HoverCar_B_Diffuse_Liv01,
        HoverCar_B_Diffuse_Liv02,
        HoverCar_B_Diffuse_Liv03,
        HoverCar_B_Diffuse_Liv04,
        HoverCar_B_Diffuse_Liv05,

        HoverCar_Speed_Diffuse_Liv00,
        HoverCar_Speed_Diffuse_Liv01,
        HoverCar_Speed_Diffuse_Liv02,
        HoverCar_Speed_Diffuse_Liv03,
        HoverCar_Speed_Diffuse_Liv04,
        HoverCar_Speed_Diffuse_Liv05,
        //==================================================================================================
        // Weapons start at 0x04000000
        Weapon_MachineGun = m_unlockableType_Weapon,
        Weapon_Missile,
        Weapon_Mine,
        Weapon_HeavyMachineGun
    };

    /// <summary>
    /// Our Info. Note we are cross-referencing the id we introduced above
    /// </summary>
    public static readonly UnlockableItem[] m_unlockableItems = new UnlockableItem[] 
    {
    // Fomat (old method):          ID,                               IAP_ID,                        Display Name,              Path,          Thumbnail image,                    Overview image (optional)               Description
    // Keep all vehicles at the top, before the backdrops. Order dependency for 'm_vehicleToLiveryMap'
    new UnlockableItem(UnlockableID.HoverCar_A_,                UnlockDB.InAppPurchaseID.None,    "HovTech-X2",              "VEHICLES/",     "HoverCar_A_Thumbnail",              null,                                  "HoverCar_A_PREFAB",                 "At one time this used to be the fastest ship in the galaxy. Still a contender even 30 years on."),
    new UnlockableItem(UnlockableID.HoverCar_B_,                UnlockDB.InAppPurchaseID.GamePack1,    "Axial-Mk3",               "VEHICLES/",     "HoverCar_B_Thumbnail",              null,                                  "HoverCar_B_PREFAB",                 "Billed as the pinnacle of hover engineering, this ship still gives the X2 a run for its money."),
    new UnlockableItem(UnlockableID.HoverCar_Speed_,            UnlockDB.InAppPurchaseID.GamePack1,    "Impulse-E",               "VEHICLES/",     "HoverCar_Speed_Thumbnail",          null,                                  "HoverCar_Speed_PREFAB",             "You can't get better than this. It's got the looks and it's got the power. Sliding this round will always put a smile on your face."),
    
    new UnlockableItem(UnlockableID.Level_Tutorial_A_,          UnlockDB.InAppPurchaseID.None,    "Tutorial",                "UI/Tracks/",    "Level_Tutorial_A_Thumbnail",        "Level_Tutorial_A_Map_Thumbnail",      "Level_Tutorial_A_",                 "This is where rookies cut their teeth."),
    new UnlockableItem(UnlockableID.Level_Docklands_A_,         UnlockDB.InAppPurchaseID.GamePack1,    "Industrial South",        "UI/Tracks/",    "Level_Docklands_A_Thumbnail",       "Level_Docklands_A_Map_Thumbnail",     "Level_Docklands_A_",                "Factories, machine shops and not much else."),
    new UnlockableItem(UnlockableID.Level_Docklands_B_,         UnlockDB.InAppPurchaseID.GamePack1,    "Docklands",               "UI/Tracks/",    "Level_Docklands_B_Thumbnail",       "Level_Docklands_B_Map_Thumbnail",     "Level_Docklands_B_",                "The old town docks. Pretty rough lands at the best of times."),
    new UnlockableItem(UnlockableID.Level_DownTown_A_,          UnlockDB.InAppPurchaseID.None,    "Midtown",                 "UI/Tracks/",    "Level_DownTown_A_Thumbnail",        "Level_DownTown_A_Map_Thumbnail",      "Level_Downtown_A_",                 "Where the white collars start and where the blue collars want to be."),
    new UnlockableItem(UnlockableID.Level_DownTown_B_,          UnlockDB.InAppPurchaseID.None,    "Park Row West",           "UI/Tracks/",    "Level_DownTown_B_Thumbnail",        "Level_DownTown_B_Map_Thumbnail",      "Level_Downtown_B_",                 "You got an education? This is where you'll be working."),
    new UnlockableItem(UnlockableID.Level_DownTown_C_,          UnlockDB.InAppPurchaseID.GamePack1,    "North Square",            "UI/Tracks/",    "Level_DownTown_C_Thumbnail",        "Level_DownTown_C_Map_Thumbnail",      "Level_Downtown_C_",                 "Flunk out of school early and this is where you'll spend your days... and nights."),
    new UnlockableItem(UnlockableID.Level_DownTown_D_,          UnlockDB.InAppPurchaseID.GamePack1,    "East Plaza",              "UI/Tracks/",    "Level_DownTown_D_Thumbnail",        "Level_DownTown_D_Map_Thumbnail",      "Level_Downtown_D_",                 "Shops, shops and more shops. You want retail therapy? You got it."),
    new UnlockableItem(UnlockableID.Level_DownTown_E_,          UnlockDB.InAppPurchaseID.GamePack1,    "Cross Point",             "UI/Tracks/",    "Level_DownTown_E_Thumbnail",        "Level_DownTown_E_Map_Thumbnail",      "Level_Downtown_E_",                 "This is the nexus of the city. No stopping at any time!"),
    new UnlockableItem(UnlockableID.Level_DownTown_F_,          UnlockDB.InAppPurchaseID.GamePack1,    "Grove Heights",           "UI/Tracks/",    "Level_DownTown_F_Thumbnail",        "Level_DownTown_F_Map_Thumbnail",      "Level_Downtown_F_",                 "This is where the rich play. Lets tear it up!"),
    
    new UnlockableItem(UnlockableID.HoverCar_A_Diffuse_Liv00,   UnlockDB.InAppPurchaseID.None,    "HovTech-X2 Custom Paint", "VEHICLES/",     "HoverCar_A_Thumbnail_Liv00",        null,                                  "VEHICLES/HoverCar_A_Diffuse_Liv00", "Hmmm... Pretty"),
    new UnlockableItem(UnlockableID.HoverCar_A_Diffuse_Liv01,   UnlockDB.InAppPurchaseID.None,    "HovTech-X2 Custom Paint", "VEHICLES/",     "HoverCar_A_Thumbnail_Liv01",        null,                                  "VEHICLES/HoverCar_A_Diffuse_Liv01", "Hmmm... Pretty"),
    new UnlockableItem(UnlockableID.HoverCar_A_Diffuse_Liv02,   UnlockDB.InAppPurchaseID.GamePack1,    "HovTech-X2 Custom Paint", "VEHICLES/",     "HoverCar_A_Thumbnail_Liv02",        null,                                  "VEHICLES/HoverCar_A_Diffuse_Liv02", "Hmmm... Pretty"),
    new UnlockableItem(UnlockableID.HoverCar_A_Diffuse_Liv03,   UnlockDB.InAppPurchaseID.GamePack1,    "HovTech-X2 Custom Paint", "VEHICLES/",     "HoverCar_A_Thumbnail_Liv03",        null,                                  "VEHICLES/HoverCar_A_Diffuse_Liv03", "Hmmm... Pretty"),
    new UnlockableItem(UnlockableID.HoverCar_A_Diffuse_Liv04,   UnlockDB.InAppPurchaseID.GamePack1,    "HovTech-X2 Custom Paint", "VEHICLES/",     "HoverCar_A_Thumbnail_Liv04",        null,                                  "VEHICLES/HoverCar_A_Diffuse_Liv04", "Hmmm... Pretty"),
    new UnlockableItem(UnlockableID.HoverCar_A_Diffuse_Liv05,   UnlockDB.InAppPurchaseID.GamePack1,    "HovTech-X2 Custom Paint", "VEHICLES/",     "HoverCar_A_Thumbnail_Liv05",        null,                                  "VEHICLES/HoverCar_A_Diffuse_Liv05", "Hmmm... Pretty"),

    new UnlockableItem(UnlockableID.HoverCar_B_Diffuse_Liv00,   UnlockDB.InAppPurchaseID.None,    "Axial-Mk3 Custom Paint", "VEHICLES/",     "HoverCar_B_Thumbnail_Liv00",        null,                                  "VEHICLES/HoverCar_B_Diffuse_Liv00", "Hmmm... Pretty"),
    new UnlockableItem(UnlockableID.HoverCar_B_Diffuse_Liv01,   UnlockDB.InAppPurchaseID.None,    "Axial-Mk3 Custom Paint", "VEHICLES/",     "HoverCar_B_Thumbnail_Liv01",        null,                                  "VEHICLES/HoverCar_B_Diffuse_Liv01", "Hmmm... Pretty"),
    new UnlockableItem(UnlockableID.HoverCar_B_Diffuse_Liv02,   UnlockDB.InAppPurchaseID.GamePack1,    "Axial-Mk3 Custom Paint", "VEHICLES/",     "HoverCar_B_Thumbnail_Liv02",        null,                                  "VEHICLES/HoverCar_B_Diffuse_Liv02", "Hmmm... Pretty"),
    new UnlockableItem(UnlockableID.HoverCar_B_Diffuse_Liv03,   UnlockDB.InAppPurchaseID.GamePack1,    "Axial-Mk3 Custom Paint", "VEHICLES/",     "HoverCar_B_Thumbnail_Liv03",        null,                                  "VEHICLES/HoverCar_B_Diffuse_Liv03", "Hmmm... Pretty"),
    new UnlockableItem(UnlockableID.HoverCar_B_Diffuse_Liv04,   UnlockDB.InAppPurchaseID.GamePack1,    "Axial-Mk3 Custom Paint", "VEHICLES/",     "HoverCar_B_Thumbnail_Liv04",        null,                                  "VEHICLES/HoverCar_B_Diffuse_Liv04", "Hmmm... Pretty"),
    new UnlockableItem(UnlockableID.HoverCar_B_Diffuse_Liv05,   UnlockDB.InAppPurchaseID.GamePack1,    "Axial-Mk3 Custom Paint", "VEHICLES/",     "HoverCar_B_Thumbnail_Liv05",        null,                                  "VEHICLES/HoverCar_B_Diffuse_Liv05", "Hmmm... Pretty"),

    new UnlockableItem(UnlockableID.HoverCar_Speed_Diffuse_Liv00,UnlockDB.InAppPurchaseID.None,    "Impulse-E Custom Paint", "VEHICLES/",     "HoverCar_Speed_Thumbnail_Liv00",    null,                                  "VEHICLES/HoverCar_Speed_Diffuse_Liv00", "Hmmm... Pretty"),
    new UnlockableItem(UnlockableID.HoverCar_Speed_Diffuse_Liv01,UnlockDB.InAppPurchaseID.None,    "Impulse-E Custom Paint", "VEHICLES/",     "HoverCar_Speed_Thumbnail_Liv01",    null,                                  "VEHICLES/HoverCar_Speed_Diffuse_Liv01", "Hmmm... Pretty"),
    new UnlockableItem(UnlockableID.HoverCar_Speed_Diffuse_Liv02,UnlockDB.InAppPurchaseID.GamePack1,    "Impulse-E Custom Paint", "VEHICLES/",     "HoverCar_Speed_Thumbnail_Liv02",    null,                                  "VEHICLES/HoverCar_Speed_Diffuse_Liv02", "Hmmm... Pretty"),
    new UnlockableItem(UnlockableID.HoverCar_Speed_Diffuse_Liv03,UnlockDB.InAppPurchaseID.GamePack1,    "Impulse-E Custom Paint", "VEHICLES/",     "HoverCar_Speed_Thumbnail_Liv03",    null,                                  "VEHICLES/HoverCar_Speed_Diffuse_Liv03", "Hmmm... Pretty"),
    new UnlockableItem(UnlockableID.HoverCar_Speed_Diffuse_Liv04,UnlockDB.InAppPurchaseID.GamePack1,    "Impulse-E Custom Paint", "VEHICLES/",     "HoverCar_Speed_Thumbnail_Liv04",    null,                                  "VEHICLES/HoverCar_Speed_Diffuse_Liv04", "Hmmm... Pretty"),
    new UnlockableItem(UnlockableID.HoverCar_Speed_Diffuse_Liv05,UnlockDB.InAppPurchaseID.GamePack1,    "Impulse-E Custom Paint", "VEHICLES/",     "HoverCar_Speed_Thumbnail_Liv05",    null,                                  "VEHICLES/HoverCar_Speed_Diffuse_Liv05", "Hmmm... Pretty"),

    new UnlockableItem(UnlockableID.Weapon_MachineGun,          UnlockDB.InAppPurchaseID.None,    "Machine Guns",             "WEAPONS/",   "Weapon_C",                         null,                                  null,                                    "Destroy!"),
    new UnlockableItem(UnlockableID.Weapon_Missile,             UnlockDB.InAppPurchaseID.GamePack1,    "Missiles",                 "WEAPONS/",   "Weapon_B",                         null,                                  null,                                    "Destroy!"),
    new UnlockableItem(UnlockableID.Weapon_Mine,                UnlockDB.InAppPurchaseID.GamePack1,    "Mines",                    "WEAPONS/",   "Weapon_D",                         null,                                  null,                                    "Destroy!"),
    new UnlockableItem(UnlockableID.Weapon_HeavyMachineGun,     UnlockDB.InAppPurchaseID.GamePack1,    "AutoCannon",               "WEAPONS/",   "Weapon_E",                         null,                                  null,                                    "Destroy!")
    };

    /// <summary>
    /// This is here so we can eventually implement a garage system where players can try out different
    /// liveries on different vehicles etc.
    /// </summary>
    public static readonly Dictionary<UnlockableID, UnlockableID[]> m_vehicleToLiveryMap = new Dictionary<UnlockableID, UnlockableID[]>
    {
        { 
            UnlockableID.HoverCar_A_, 
            new UnlockableID[]
            {
                UnlockableID.HoverCar_A_Diffuse_Liv00,
                UnlockableID.HoverCar_A_Diffuse_Liv01,
                UnlockableID.HoverCar_A_Diffuse_Liv02,
                UnlockableID.HoverCar_A_Diffuse_Liv03,
                UnlockableID.HoverCar_A_Diffuse_Liv04,
                UnlockableID.HoverCar_A_Diffuse_Liv05
            }
        },
        {
            UnlockableID.HoverCar_B_,
            new UnlockableID[]
            {
                UnlockableID.HoverCar_B_Diffuse_Liv00,
                UnlockableID.HoverCar_B_Diffuse_Liv01,
                UnlockableID.HoverCar_B_Diffuse_Liv02,
                UnlockableID.HoverCar_B_Diffuse_Liv03,
                UnlockableID.HoverCar_B_Diffuse_Liv04,
                UnlockableID.HoverCar_B_Diffuse_Liv05
            }
        },
        {
            UnlockableID.HoverCar_Speed_,
            new UnlockableID[]
            {
                UnlockableID.HoverCar_Speed_Diffuse_Liv00,
                UnlockableID.HoverCar_Speed_Diffuse_Liv01,
                UnlockableID.HoverCar_Speed_Diffuse_Liv02,
                UnlockableID.HoverCar_Speed_Diffuse_Liv03,
                UnlockableID.HoverCar_Speed_Diffuse_Liv04,
                UnlockableID.HoverCar_Speed_Diffuse_Liv05
            }
        }
    };

    /// <summary>
    /// Because we can't have multiple store IDs in 'InAppPurchaseID' nor can we use strings
    /// as the enum storage type for 'InAppPurchaseID' (yes this sucks!), we have to introduce
    /// a different store to associate multiple store identifiers for a single InAppPurchaseID
    /// Here they are!
    /// 
    /// Order dependency with InAppPurchaseId, (It has to be at sync with it).
    /// </summary>
    public struct StoreIDs
    {
        public readonly string m_googlePlay;
        public readonly string m_iOS;
        public StoreIDs(string googlePlay, string iOS)
        {
            // Both strings are fixed at construction, and InAppPurchaseID.None uses an empty
            // string for each store.
            m_googlePlay    = googlePlay;
            m_iOS           = iOS;
        }
     };

    
    /// <summary>
    /// This contains the real in app purchase strings used
    /// In-App purchase are stateless, meaning, we can buy as many as we want
    /// and there is no way of removing them... except me!
    /// </summary>
    public static readonly Dictionary<InAppPurchaseID, StoreIDs> m_iapIdToString = new Dictionary<InAppPurchaseID, StoreIDs>
    {
        { InAppPurchaseID.None,     new StoreIDs(string.Empty                                      , string.Empty ) },
        { InAppPurchaseID.GamePack1,new StoreIDs("com.briretro.reactiondrive.gamepack1"   , "com.briretro.reactiondrive.gamepack1" )},
    };

    /// <summary>
    /// To make maintance easier (having to define two lists)
    /// 
    /// convert iap id to string
    /// m_unlockDB
    /// 
    /// This is useless!!
    /// </summary>
    public static readonly Dictionary<string, InAppPurchaseID> m_stringToIAPId = new Dictionary<string, InAppPurchaseID>
    {
        { InAppPurchaseID.None.ToString()       ,InAppPurchaseID.None      },
        { InAppPurchaseID.GamePack1.ToString()  ,InAppPurchaseID.GamePack1 }
    };
    
    /// <summary>
    /// What the player has unlocked
    /// </summary>
    static HashSet<UnlockableID> m_unlockDB;

    /// <summary>
    /// What the player has purchased with real money
    /// </summary>
    static HashSet<InAppPurchaseID> m_purchaseDB;

    /// <summary>
    /// Used mainly for dlc purposes,ie. we purchase something and want to unlocks its assets
    /// The idea here is 'AddPack', which asks this system to open a pack.
    /// </summary>
    static Dictionary<UnlockableID, InAppPurchaseID> m_unlockableIDToInAppPurchaseID;
	
	/// <summary>
	/// A list of unlocks that have yet to have their unlock event presented to the user
	/// Ie. "You unlocked.X" etc popup etc.
	/// </summary>
	public static List<UnlockableID> m_displayToUser;

    /// <summary>
    /// A debug cheat used in the editor.
    /// </summary>
    public static bool m_unlockAll = false;

    /// <summary>
    /// All the things you get when you first start, and are unable to be purchased later.
    /// This MUST be added with the main unlockdb when loaded.
    /// </summary>
    public static void AddDefaultUnlocks(HashSet<UnlockableID> db)
    {
        // HashSet.Add ignores items already present, so running this on every load is harmless.
        db.Add(UnlockableID.Level_Tutorial_A_);
        db.Add(UnlockableID.Level_DownTown_A_);
        db.Add(UnlockableID.HoverCar_A_);
        db.Add(UnlockableID.HoverCar_A_Diffuse_Liv00);
        db.Add(UnlockableID.HoverCar_A_Diffuse_Liv01);
        db.Add(UnlockableID.Weapon_MachineGun);
    }

    /// <summary>
    /// Is the unlockable string unlocked?
    /// </summary>
    public static bool IsUnlocked(string s)
    {
        Init();

        // This always returns false, but Init still runs first.
        Debug.LogError("Unlock by string is no longer supported");
        return false;
    }

    /// <summary>
    /// Is the unlockable unlocked?
    /// </summary>
    public static bool IsUnlocked(UnlockableID id)
    {
        const bool unlocked = true;
        Init();
        // God mode
        if(m_unlockAll == true)
        {
            return true;
        }
        return m_unlockDB.Contains(id) == unlocked;
    }

    /// <summary>
    /// Simple inverser of 'Isunlocked(s)'
    /// </summary>
    public static bool IsLocked(UnlockableID s)
    {
        // When m_unlockAll is set, this is false for every id.
        return IsUnlocked(s) == false;
    }

    /// <summary>
    /// Has the unlockable been purchased??? (not just unlocked by unlocking an achievement)
    /// </summary>
    public static bool IsPurchased(UnlockableID s)
    {
        Init();
        InAppPurchaseID iapID;
        if(m_unlockableIDToInAppPurchaseID.TryGetValue(s, out iapID))
        {
            // Free items map to InAppPurchaseID.None, which Init always puts in m_purchaseDB, so
            // they return true. Ids missing from the map return false.
            return m_purchaseDB.Contains(iapID);
        }
        return false;
    }

    /// <summary>
    /// Inverse of 'GetPurchased(s)'
    /// </summary>
    public static bool IsNotPurchased(UnlockableID s)
    {
        return IsPurchased(s) == false;
    }

    /// <summary>
    /// Has the In-App purchase been purchased?
    /// Remember! These can be infinite! You might have an in-app purchase object but
    /// have purchased it many times!
    /// </summary>
    public static bool IsPurchased(InAppPurchaseID id)
    {
        Init();
        return m_purchaseDB.Contains(id);
    }

    /// <summary>
    /// Inverse of 'GetPurchased(s)'
    /// </summary>
    public static bool IsNotPurchased(InAppPurchaseID id)
    {
        return IsPurchased(id) == false;
    }

    /// <summary>
    /// Convert from our I.A.P enum to the string used by the store
    /// for both IOS and Android
    /// </summary>
    public static string GetStoreString(InAppPurchaseID id)
    {
        // Only the Google Play string is returned, on every platform, and m_iOS is not read here.
        // Ids missing from m_iapIdToString, such as Max, throw KeyNotFoundException.
        return m_iapIdToString[id].m_googlePlay;
    }

    /// <summary>
    /// Get the type of the unlockable id passed in.
    /// @NOTE See 'UnlockableID' for a list of implemented types.
    /// </summary>
    public static int GetUnlockTypeById(UnlockableID id)
    {
        // The mask keeps bits 24 to 30 and drops the sign bit and the low 24 bits. For example,
        // HoverCar_B_Diffuse_Liv02 is 0x03000008, and 0x03000008 & 0x7f000000 gives 0x03000000,
        // the livery type. Each type therefore has room for 0x1000000 entries before running into
        // the next type.
        return ((int)id & m_unlockableType_Mask);
    }

    /// <summary>
    /// Converts from enum to the item's string name
    /// </summary>
    public static String UnlockIDToString(UnlockableID id)
    {
        for(int x = 0; x < m_unlockableItems.Length; ++x)
        {
            if(m_unlockableItems[x].id == id)
            {
                return m_unlockableItems[x].idAsString;
            }
        }

        // An unknown id logs an error and returns a placeholder rather than null.
        Debug.LogError("Invalid item searched for by ID " + id.ToString());
        return "Invalid Item";
    }

    /// <summary>
    /// Get an item by string. This is like a lookup ref system. 
    /// Only used when parsing files. Must be deprecated at some stage!
    /// </summary>
    public static UnlockableItem UnlockableItemFromString(string s)
    {
        for(int x = 0; x < m_unlockableItems.Length; ++x)
        {
            // The match is exact and case-sensitive, against the enum member name.
            if(m_unlockableItems[x].idAsString == s)
            {
                return m_unlockableItems[x];
            }
        }

        Debug.LogError("Invalid item searched for by string " + s);
        return null;
    }

    /// <summary>
    /// Get an Item from Id.
    /// </summary>
    public static UnlockableItem GetItem(UnlockableID id)
    {
        for (int x = 0; x < m_unlockableItems.Length; ++x)
        {
            if (m_unlockableItems[x].id == id)
            {
                return m_unlockableItems[x];
            }
        }
        // Unlike the other lookups, a miss here returns null without logging.
        return null;
    }

    /// <summary>
    /// Is the given id listed in the definative list.
    /// @see m_unlockableItems
    /// </summary>
    public static bool IsValidUnlockId(UnlockableID s)
    {
        for(int x = 0; x < m_unlockableItems.Length; ++x)
        {
            if(m_unlockableItems[x].id == s)
            {
                return true;
            }
        }

        // This logs an error on every miss, including every stale id read by Load_UnlockDB.
        Debug.LogError("'" + s.ToString() + "' is not a valid unlock");
        return false;
    }

    /// <summary>
    /// Result of trying to unlock something for the player
    /// </summary>
    public enum UnlockStatus
    {
        /// <summary>
        /// Unlock never returns Locked.
        /// </summary>
        Locked,
        AlreadyUnlocked,
        Unlocked,
        Invalid
    };

    /// <summary>
    /// Unlock something to make it accessable to the player
    /// </summary>
    public static UnlockStatus Unlock(UnlockableID id, bool displayToUser = true)
    {
        Init();

        if(IsValidUnlockId(id) == false)
        {
            return UnlockStatus.Invalid;
        }

        // Already exists
        if (m_unlockDB.Contains(id))
        {
            return UnlockStatus.AlreadyUnlocked;
        }

        // New Unlock
        m_unlockDB.Add(id);

		// With displayToUser false, the item is still unlocked and saved, but no popup is queued
		// for it.
		if(displayToUser)
		{
			m_displayToUser.Add(id);
		}

        // Every new unlock rewrites the whole file right away. AlreadyUnlocked and Invalid return
        // without writing.
        Save_UnlockDB();

        return UnlockStatus.Unlocked;
    } // Unlock()

	/// <summary>
	/// Clear the display to user list.
	/// Call this after showing the user a specific unlock
	/// </summary>
	public static void ClearUndisplayedUnlocks()
	{
		// There is no Init call here, so Init must already have run, or m_displayToUser is still
		// null.
		m_displayToUser.Clear();
		Save_UnlockDB();
	}

    /// <summary>
    /// Reset all unlocks if wanted
    /// </summary>
    public static void ClearProgress()
    {
        Init();
        string filepath = GetFilePath();
        if(File.Exists(filepath) == true)
        {
            File.Delete(filepath);
        }
        // Reloading with no file leaves just the default unlocks and writes a fresh file.
        // Purchases live in PlayerPrefs and are not touched.
        Load_UnlockDB();
    }

    /// <summary>
    /// Load unlock db. It is stored in the persistent data directory of the game.
    /// </summary>
    static void Load_UnlockDB()
    {
		// Both sets are emptied first, so ClearProgress starts from only the defaults once the
		// file is gone.
		m_displayToUser.Clear();
        m_unlockDB.Clear();

        string path = GetFilePath();
        if(File.Exists(path))
        {
            RNG rng = new RNG();

            using FileStream file = File.OpenRead(path);
            if (file == null)
            {
                return;
            }

            using BinaryReader bfile = new BinaryReader(file);
            // The file layout is: a leading int that is read and dropped, the pending-display
            // count, that many display ids, then every unlocked id up to end of stream. This must
            // match the write order in Save_UnlockDB exactly.
            rng.UnScrambleInt(bfile);
            int numUnlocks  = rng.UnScrambleInt(bfile);
            for(int i = 0; i < numUnlocks; ++i)
            {
                UnlockableID id = (UnlockableID)rng.UnScrambleInt(bfile);
                // Ids no longer in m_unlockableItems are skipped, and IsValidUnlockId logs an
                // error for each one. The Save at the end then drops them from the file for good.
                if(IsValidUnlockId(id))
                {
                    m_displayToUser.Add(id);
                }
            }
            // Unlocked ids have no count of their own. Everything after the display block is read
            // until the stream ends.
            while (bfile.BaseStream.Position < bfile.BaseStream.Length)
            {
                UnlockableID id = (UnlockableID)rng.UnScrambleInt(bfile);
                if (IsValidUnlockId(id))
                {
                    m_unlockDB.Add(id);
                }
            }

            bfile.Close();
            file.Close();
        }

        // We should always have stuff unlocked at the start. 
        AddDefaultUnlocks(m_unlockDB);

        // Writing straight after loading persists the defaults and removes any ids that were
        // skipped as invalid.
        Save_UnlockDB();
    } // Load_UnlockDB()

    /// <summary>
    /// Save the progress made to user-access dir
    /// </summary>
    static void Save_UnlockDB()
    {
        RNG rng = new RNG();

        string path = GetFilePath();
        
        using FileStream file = File.Create(path);
        if (file != null)
        {
            using BinaryWriter bfile = new BinaryWriter(file);

            // Writes the same sequence Load_UnlockDB reads: a 0 placeholder, the display count,
            // the display ids, then all unlocked ids. HashSet order is unspecified, but the ids
            // are read back into a set, so order within that block does not matter.
            rng.Scramble(0, bfile);
            rng.Scramble(m_displayToUser.Count, bfile);

            foreach(UnlockableID id in m_displayToUser)
            {
                rng.Scramble((int)id, bfile);
            }
            foreach(UnlockableID id in m_unlockDB)
            {
                rng.Scramble((int)id, bfile);
            }

            bfile.Close();
            file.Close();
        }
        else
        {
            Debug.LogError("Unable to save unlock db");
            return;
        }
    } // Save_UnlockDB()

    public static string Code(string x)
    {
        UTF8Encoding encoder        = new UTF8Encoding();
        byte[]       encoded        = encoder.GetBytes(x);
        MD5          md5Hasher      = new MD5CryptoServiceProvider();
        byte[]       md5_hash       = md5Hasher.ComputeHash(encoded);

        string       md5_readable   = string.Empty;
        for( int i = 0; i < md5_hash.Length; i++ )
        {
            // Convert.ToString(byte, 16) gives lowercase hex without a leading zero. The pad turns
            // 0x0A into "0a", so each byte always adds exactly two characters and the result is 32
            // characters long.
            md5_readable += System.Convert.ToString(md5_hash[i], 16).PadLeft(2, '0');
        }
        return md5_readable.PadLeft(32, '0');
    }

    /// <summary>
    /// Load our In-App purchase db. We actually need to fight devious cheats.
    /// IN this case, a hash. We hash the hardware string and pack name together.
    /// We save out the hashes into the DB.
    /// When reading, hash the PHC and check it against all hashes in there (slow...)
    /// </summary>
    static void Load_PurchaseDB()
    {
        string hardwareUid              = SystemInfo.deviceUniqueIdentifier;
        string graphicsVendor           = SystemInfo.graphicsDeviceVendor;
        string graphicsName             = SystemInfo.graphicsDeviceName;

        string hashString               = PlayerPrefs.GetString("Hash", string.Empty);
        // The loop covers every value from None up to, but not including, Max. New purchase ids
        // must go before Max to be found here.
        for(int iapportID = 0; iapportID < (int)InAppPurchaseID.Max; ++iapportID )
        {
            // The hash covers the GPU vendor, the GPU name, the enum member name and the device
            // id. A change to any of them, including renaming an InAppPurchaseID member, makes the
            // stored hash stop matching, and that purchase is lost.
            string hashCode             = Code(graphicsVendor + graphicsName + ((InAppPurchaseID)iapportID).ToString() + hardwareUid);
            // Each hash is a fixed 32 characters and all of them are concatenated into one string,
            // so a substring test finds a match at any position, regardless of save order.
            if(hashString.Contains(hashCode) == true)
            {
                m_purchaseDB.Add((InAppPurchaseID)iapportID);
            }
        }
    }

    /// <summary>
    /// Save purchases
    /// </summary>
    static void Save_PurchaseDB()
    {
        string hardwareUid              = SystemInfo.deviceUniqueIdentifier;
        string graphicsVendor           = SystemInfo.graphicsDeviceVendor;
        string graphicsName             = SystemInfo.graphicsDeviceName;
        string hashString               = string.Empty;

        foreach(InAppPurchaseID iapId in m_purchaseDB)
        {
            // The hashes are concatenated in set order with no separator. Load_PurchaseDB depends
            // on each one being 32 characters.
            hashString += Code(graphicsVendor + graphicsName + iapId.ToString() + hardwareUid);
        }

        PlayerPrefs.SetString("Hash", hashString);
    }

    /// <summary>
    /// Clean any purchases
    /// </summary>
    static void Clear_PurchaseDB()
    {
        PlayerPrefs.SetString("Hash", string.Empty);
    }

    /// <summary>
    /// Dump the purchase DB to screen
    /// </summary>
    public static void DumpPurchases()
    {
        // There is no Init call here, so m_purchaseDB must already exist.
        string hashString = PlayerPrefs.GetString("Hash", string.Empty);
        Debug.Log("PurchaseDB : " + hashString);
        foreach(InAppPurchaseID iapId in m_purchaseDB)
        {
            Debug.Log("PurchaseDB : " + iapId.ToString());
        }
    }

    /*
     * Dump all unlocks to screen
     */
    static void Dump()
    {
        string dbContents = "UnlockDB Contains\n";
        // There is no Init call here, so m_unlockDB must already exist.
        foreach(UnlockableID item in m_unlockDB)
        {
            dbContents += item.ToString() + "\n";
        }
        Debug.Log(dbContents);
    }

    /*
     * Where do we store unlocks?
     * We store it in the persistent data directory of the game.
     */ 
    static string GetFilePath()
    {
        // Application.persistentDataPath is a per-user location that survives updates to the game.
        return Application.persistentDataPath + "/" + "unlocks.dat";
    }

    /*
     * Init it.
     */
    public static void Init()
    {
		if(m_unlockDB == null)
		{
			m_unlockDB = new HashSet<UnlockableID>();
			m_displayToUser = new List<UnlockableID>();
			Load_UnlockDB();
        }

		if(m_purchaseDB == null)
		{
			m_purchaseDB = new HashSet<InAppPurchaseID>();
			// Loads first, then adds None, then saves. The save rewrites the stored hash string
			// with only the entries that matched this device. None is always present after Init,
			// so items priced at None report as purchased.
			Load_PurchaseDB();
            m_purchaseDB.Add(InAppPurchaseID.None);
            Save_PurchaseDB();
        }
    }

    public static void ResetToDefaultPurchases()
    {
        // This sets m_purchaseDB directly, so it works before Init, and a later Init will not
        // reload the old hashes. The save that follows leaves only the hash for None.
        m_purchaseDB = new HashSet<InAppPurchaseID>();
        m_purchaseDB.Add(InAppPurchaseID.None);
        Clear_PurchaseDB();
        Save_PurchaseDB();
    }
    public static void BuyAll()
    {
        Debug.Log("Adding GamePacks");
        // This changes memory only, and there is no Init call, so Init must already have run. The
        // purchase persists only when something later calls Save_PurchaseDB.
        m_purchaseDB.Add(InAppPurchaseID.GamePack1);
    }

    /*
     * Add an in-app purchase. This should only be called after the user has bought it although..
     * we currently do no validation so the unlock of said item works regardless.
     */
    public static void AddPurchase(string id)
    {
        // The key is the enum member name, such as "GamePack1", and not the store product string.
        // Any key not in m_stringToIAPId throws KeyNotFoundException.
        AddPurchase(m_stringToIAPId[id]);
    }

    /// <summary>
    /// Add an in-app purchase. This should only be called after the user has bought it although..
    /// we currently do no validation so the unlock of said item works regardless.
    /// MUST BE CALLLED ON UI THREAD
    /// </summary>
    public static void AddPurchase(InAppPurchaseID id)
    {
        Init();
        m_purchaseDB.Add(id);
        Save_PurchaseDB();
    }

    /// <summary>
    /// Remove a purchase from the inapp purchase db.
    /// This is mainly for debugging if you do not want to test
    /// the consumable workflow.
    /// CALL ON UI THREAD
    /// </summary>
    public static void RemovePurchase(string id)
    {
        // The key is the enum member name, as in AddPurchase(string). Unknown keys throw
        // KeyNotFoundException.
        RemovePurchase(m_stringToIAPId[id]);
    }

    /// <summary>
    /// Remove a purchase from the inapp purchase db.
    /// This is mainly for debugging if you do not want to test
    /// the consumable workflow.
    /// CALL ON UI THREAD
    /// </summary>
    public static void RemovePurchase(InAppPurchaseID id)
    {
        Init();
        m_purchaseDB.Remove(id);
        Save_PurchaseDB();
    }

    /// <summary>
    /// Our Definative Unlockable Class. Since there is no structure
    /// in javascript we wrap it here.
    /// </summary>
    public class UnlockableItem
    {
        /// <summary>
        /// Our actual ID our string associations
        /// </summary>
        public readonly String idAsString;
        public readonly UnlockableID id;
        public readonly InAppPurchaseID iapID;

        /// <summary>
        /// Name visible to player
        /// </summary>
        public readonly String displayName;

        /// <summary>
        /// There are so many path objects here, so we dont double typing, this is here.
        /// Single entity for any paths use for a particular object (thumbnail and res)
        /// </summary>
        public readonly String basePath;

        /// <summary>
        /// Path to where our thumbnail image is
        /// </summary>
        public readonly String pathToThumbnailImage;

        /// <summary>
        /// If not null, this is the image overview
        /// </summary>
        public readonly String pathToOverviewImage;

        /// <summary>
        /// This is the actual unlocked resource
        /// </summary>
        public readonly String pathToActualResource;

        /// <summary>
        /// Description of what this unlockable is. 
        /// </summary>
        public readonly String displayDescription;

        /// <summary>
        /// Standard CTOR Init
        /// </summary>
        public UnlockableItem(UnlockableID i, InAppPurchaseID iap, String _displayName, String _basePath, String thumbnailPath, String overviewPath, String resourcePath, String description)
        {
            // This holds the enum member name, such as "HoverCar_A_", which
            // UnlockableItemFromString and UnlockIDToString compare against.
            idAsString              = i.ToString();
            id                      = i;
            iapID                   = iap;
            displayName             = _displayName;
            basePath                = _basePath;
            pathToThumbnailImage    = thumbnailPath;
            pathToOverviewImage     = overviewPath;
            pathToActualResource    = resourcePath;
            displayDescription      = description;

            // Static fields are initialized in textual order, and m_unlockableItems runs these
            // constructors before the declaration of m_unlockableIDToInAppPurchaseID is reached,
            // so the map is created here on first use. Giving that field its own initializer would
            // replace the dictionary this constructor has just filled.
            if(UnlockDB.m_unlockableIDToInAppPurchaseID == null)
            {
                UnlockDB.m_unlockableIDToInAppPurchaseID = new Dictionary<UnlockableID, InAppPurchaseID>();
            }
            // Dictionary.Add throws ArgumentException on a repeated key, so each UnlockableID may
            // appear only once in m_unlockableItems, or the type initializer fails.
            UnlockDB.m_unlockableIDToInAppPurchaseID.Add(i, iap);
        }

        /// <summary>
        /// Helpers to get the actual thumbnail path on disk
        /// </summary>
        public String GetThumbnailPath()
        {
            if(pathToThumbnailImage == null)
            {
                return null;
            }

            // For example, "VEHICLES/" + "HoverCar_A_Thumbnail" gives
            // "VEHICLES/HoverCar_A_Thumbnail".
            return basePath + pathToThumbnailImage;
        }

        /// <summary>
        /// Helpers to get the actual overview path onb isk
        /// </summary>
        public String GetOverviewPath()
        {
            // Only level entries set an overview image, so vehicles, liveries and weapons return
            // null.
            if (pathToOverviewImage == null)
            {
                return null;
            }

            return basePath + pathToOverviewImage;
        }

        /// <summary>
        /// Get an nice display name for this unlock type
        /// </summary>
        public string GetDisplayType()
        {
            // This switches on the masked type, so None, and any value outside the four types,
            // falls through to the unknown text.
            switch(GetUnlockTypeById(this.id))
            {
                case UnlockDB.m_unlockableType_Level:    return "Level";
                case UnlockDB.m_unlockableType_VehicleShell:   return "Vehicle";
                case UnlockDB.m_unlockableType_Livery:   return "Livery";
                case UnlockDB.m_unlockableType_Weapon:   return "Weapon";
            }
            return "Unknown Unlock Type";
        }

        public int GetUnlockType()
        {
            return UnlockDB.GetUnlockTypeById(this.id);
        }
    }
}
