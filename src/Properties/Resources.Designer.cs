namespace TorleLix.Properties {
    public partial class Resources {
        
        public static string SqliteInstalled {
            get {
                return ResourceManager.GetString("SqliteInstalled", resourceCulture);
            }
        }
        
        public static string SqliteUpdated {
            get {
                return ResourceManager.GetString("SqliteUpdated", resourceCulture);
            }
        }
        
        public static string LogCityGuardStarted {
            get {
                return ResourceManager.GetString("LogCityGuardStarted", resourceCulture);
            }
        }
        
        public static string StadtwacheEnde {
            get {
                return ResourceManager.GetString("StadtwacheEnde", resourceCulture);
            }
        }
        
        public static string Stamina {
            get {
                return ResourceManager.GetString("Stamina", resourceCulture);
            }
        }
        
        public static string Star_Money {
            get {
                return ResourceManager.GetString("Star_Money", resourceCulture);
            }
        }
        
        public static string Starfish_of_death {
            get {
                return ResourceManager.GetString("Starfish_of_death", resourceCulture);
            }
        }
        
        public static string LogExpeditionStarting {
            get {
                return ResourceManager.GetString("LogExpeditionStarting", resourceCulture);
            }
        }
        
        public static string StartupApplication {
            get {
                return ResourceManager.GetString("StartupApplication", resourceCulture);
            }
        }
        
        public static string StartupBase {
            get {
                return ResourceManager.GetString("StartupBase", resourceCulture);
            }
        }
        
        public static string StartupBaseStart {
            get {
                return ResourceManager.GetString("StartupBaseStart", resourceCulture);
            }
        }
        
        public static string StartupDatabase {
            get {
                return ResourceManager.GetString("StartupDatabase", resourceCulture);
            }
        }
        
        public static string StartupDone {
            get {
                return ResourceManager.GetString("StartupDone", resourceCulture);
            }
        }
        
        public static string StartupExtract {
            get {
                return ResourceManager.GetString("StartupExtract", resourceCulture);
            }
        }
        
        public static string StartupLog {
            get {
                return ResourceManager.GetString("StartupLog", resourceCulture);
            }
        }
        
        public static string StartupRemote {
            get {
                return ResourceManager.GetString("StartupRemote", resourceCulture);
            }
        }
        
        public static string Stats {
            get {
                return ResourceManager.GetString("Stats", resourceCulture);
            }
        }
        
        public static string Stomper {
            get {
                return ResourceManager.GetString("Stomper", resourceCulture);
            }
        }
        
        public static string Stone {
            get {
                return ResourceManager.GetString("Stone", resourceCulture);
            }
        }
        
        public static string Stone_Giant {
            get {
                return ResourceManager.GetString("Stone_Giant", resourceCulture);
            }
        }
        
        public static string Stone_Large {
            get {
                return ResourceManager.GetString("Stone_Large", resourceCulture);
            }
        }
        
        public static string Stone_Small {
            get {
                return ResourceManager.GetString("Stone_Small", resourceCulture);
            }
        }
        
        public static string Stone_Troll {
            get {
                return ResourceManager.GetString("Stone_Troll", resourceCulture);
            }
        }
        
        public static string Stopping {
            get {
                return ResourceManager.GetString("Stopping", resourceCulture);
            }
        }
        
        public static string StoppingAccounts {
            get {
                return ResourceManager.GetString("StoppingAccounts", resourceCulture);
            }
        }
        
        public static string Street_Thief_with_Monkey {
            get {
                return ResourceManager.GetString("Street_Thief_with_Monkey", resourceCulture);
            }
        }
        
        public static string Strength {
            get {
                return ResourceManager.GetString("Strength", resourceCulture);
            }
        }
        
        public static string Stumbledoor {
            get {
                return ResourceManager.GetString("Stumbledoor", resourceCulture);
            }
        }
        
        public static string Sturdy_Swashbuckler {
            get {
                return ResourceManager.GetString("Sturdy_Swashbuckler", resourceCulture);
            }
        }
        
        public static string Suckling_Pig {
            get {
                return ResourceManager.GetString("Suckling_Pig", resourceCulture);
            }
        }
        
        public static string Sulky_Taurus {
            get {
                return ResourceManager.GetString("Sulky_Taurus", resourceCulture);
            }
        }
        
        public static string Sunnya {
            get {
                return ResourceManager.GetString("Sunnya", resourceCulture);
            }
        }
        
        public static string Superassassin {
            get {
                return ResourceManager.GetString("Superassassin", resourceCulture);
            }
        }
        
        public static string Surprise {
            get {
                return ResourceManager.GetString("Surprise", resourceCulture);
            }
        }
        
        public static string Swamp_Crocodile {
            get {
                return ResourceManager.GetString("Swamp_Crocodile", resourceCulture);
            }
        }
        
        public static string Swamp_Dragon {
            get {
                return ResourceManager.GetString("Swamp_Dragon", resourceCulture);
            }
        }
        
        public static string Swamp_Ghoul {
            get {
                return ResourceManager.GetString("Swamp_Ghoul", resourceCulture);
            }
        }
        
        public static string Swamp_Glompf {
            get {
                return ResourceManager.GetString("Swamp_Glompf", resourceCulture);
            }
        }
        
        public static string Swamp_Gorgon {
            get {
                return ResourceManager.GetString("Swamp_Gorgon", resourceCulture);
            }
        }
        
        public static string Swamp_Muncher {
            get {
                return ResourceManager.GetString("Swamp_Muncher", resourceCulture);
            }
        }
        
        public static string Swamp_Nymphomaniac {
            get {
                return ResourceManager.GetString("Swamp_Nymphomaniac", resourceCulture);
            }
        }
        
        public static string Swamp_Warrior {
            get {
                return ResourceManager.GetString("Swamp_Warrior", resourceCulture);
            }
        }
        
        public static string Sword_in_Stone {
            get {
                return ResourceManager.GetString("Sword_in_Stone", resourceCulture);
            }
        }
        
        public static string Taha_with_the_Ultra_Instinct {
            get {
                return ResourceManager.GetString("Taha_with_the_Ultra_Instinct", resourceCulture);
            }
        }
        
        public static string Talisman {
            get {
                return ResourceManager.GetString("Talisman", resourceCulture);
            }
        }
        
        public static string Tallahatee_filled_Cowboy {
            get {
                return ResourceManager.GetString("Tallahatee_filled_Cowboy", resourceCulture);
            }
        }
        
        public static string Tavern {
            get {
                return ResourceManager.GetString("Tavern", resourceCulture);
            }
        }
        
        public static string Tavern_of_the_Dark_Doppelgangers {
            get {
                return ResourceManager.GetString("Tavern_of_the_Dark_Doppelgangers", resourceCulture);
            }
        }
        
        public static string TavernString {
            get {
                return ResourceManager.GetString("TavernString", resourceCulture);
            }
        }
        
        public static string Tectospit {
            get {
                return ResourceManager.GetString("Tectospit", resourceCulture);
            }
        }
        
        public static string Terrible_Tinkerer {
            get {
                return ResourceManager.GetString("Terrible_Tinkerer", resourceCulture);
            }
        }
        
        public static string Terrible_Toxic_Gremlin {
            get {
                return ResourceManager.GetString("Terrible_Toxic_Gremlin", resourceCulture);
            }
        }
        
        public static string Terrifying_Demon {
            get {
                return ResourceManager.GetString("Terrifying_Demon", resourceCulture);
            }
        }
        
        public static string Terrifying_Toad {
            get {
                return ResourceManager.GetString("Terrifying_Toad", resourceCulture);
            }
        }
        
        public static string Terror_from_the_deep {
            get {
                return ResourceManager.GetString("Terror_from_the_deep", resourceCulture);
            }
        }
        
        public static string Terror_Tarantula {
            get {
                return ResourceManager.GetString("Terror_Tarantula", resourceCulture);
            }
        }
        
        public static string Terror_Tree {
            get {
                return ResourceManager.GetString("Terror_Tree", resourceCulture);
            }
        }
        
        public static string Teslarr {
            get {
                return ResourceManager.GetString("Teslarr", resourceCulture);
            }
        }
        
        public static string The_13th_Floor {
            get {
                return ResourceManager.GetString("The_13th_Floor", resourceCulture);
            }
        }
        
        public static string The_3rd_League_of_Superheroes {
            get {
                return ResourceManager.GetString("The_3rd_League_of_Superheroes", resourceCulture);
            }
        }
        
        public static string The_Bearded_Lady {
            get {
                return ResourceManager.GetString("The_Bearded_Lady", resourceCulture);
            }
        }
        
        public static string The_Blind_Knife_Thrower {
            get {
                return ResourceManager.GetString("The_Blind_Knife_Thrower", resourceCulture);
            }
        }
        
        public static string The_boss {
            get {
                return ResourceManager.GetString("The_boss", resourceCulture);
            }
        }
        
        public static string The_Count {
            get {
                return ResourceManager.GetString("The_Count", resourceCulture);
            }
        }
        
        public static string The_Dead_Baron {
            get {
                return ResourceManager.GetString("The_Dead_Baron", resourceCulture);
            }
        }
        
        public static string The_Devils_Advocate {
            get {
                return ResourceManager.GetString("The_Devils_Advocate", resourceCulture);
            }
        }
        
        public static string The_Easter_Bunny {
            get {
                return ResourceManager.GetString("The_Easter_Bunny", resourceCulture);
            }
        }
        
        public static string The_Enchanting_Genie {
            get {
                return ResourceManager.GetString("The_Enchanting_Genie", resourceCulture);
            }
        }
        
        public static string The_Extraterrestrial {
            get {
                return ResourceManager.GetString("The_Extraterrestrial", resourceCulture);
            }
        }
        
        public static string The_Fuehrers_Heap {
            get {
                return ResourceManager.GetString("The_Fuehrers_Heap", resourceCulture);
            }
        }
        
        public static string The_Gifted_One_and_Ron {
            get {
                return ResourceManager.GetString("The_Gifted_One_and_Ron", resourceCulture);
            }
        }
        
        public static string The_Ginger_Slowworm {
            get {
                return ResourceManager.GetString("The_Ginger_Slowworm", resourceCulture);
            }
        }
        
        public static string The_Guys_from_Oz {
            get {
                return ResourceManager.GetString("The_Guys_from_Oz", resourceCulture);
            }
        }
        
        public static string The_Hard_to_Burn {
            get {
                return ResourceManager.GetString("The_Hard_to_Burn", resourceCulture);
            }
        }
        
        public static string The_King {
            get {
                return ResourceManager.GetString("The_King", resourceCulture);
            }
        }
        
        public static string The_KOma_KOmmander {
            get {
                return ResourceManager.GetString("The_KOma_KOmmander", resourceCulture);
            }
        }
        
        public static string The_Last_Airgazer {
            get {
                return ResourceManager.GetString("The_Last_Airgazer", resourceCulture);
            }
        }
        
        public static string The_Meeting_Room {
            get {
                return ResourceManager.GetString("The_Meeting_Room", resourceCulture);
            }
        }
        
        public static string The_Miniature_Poodle {
            get {
                return ResourceManager.GetString("The_Miniature_Poodle", resourceCulture);
            }
        }
        
        public static string The_motherinlaw {
            get {
                return ResourceManager.GetString("The_motherinlaw", resourceCulture);
            }
        }
        
        public static string The_Necromancer {
            get {
                return ResourceManager.GetString("The_Necromancer", resourceCulture);
            }
        }
        
        public static string The_Pied_Piper_of_Jamelin {
            get {
                return ResourceManager.GetString("The_Pied_Piper_of_Jamelin", resourceCulture);
            }
        }
        
        public static string The_Protector {
            get {
                return ResourceManager.GetString("The_Protector", resourceCulture);
            }
        }
        
        public static string The_Psycho_Juggler {
            get {
                return ResourceManager.GetString("The_Psycho_Juggler", resourceCulture);
            }
        }
        
        public static string The_Riding_Mountainrange {
            get {
                return ResourceManager.GetString("The_Riding_Mountainrange", resourceCulture);
            }
        }
        
        public static string The_Server_Room {
            get {
                return ResourceManager.GetString("The_Server_Room", resourceCulture);
            }
        }
        
        public static string The_Snakeman {
            get {
                return ResourceManager.GetString("The_Snakeman", resourceCulture);
            }
        }
        
        public static string The_thing {
            get {
                return ResourceManager.GetString("The_thing", resourceCulture);
            }
        }
        
        public static string The_Woman_in_Red {
            get {
                return ResourceManager.GetString("The_Woman_in_Red", resourceCulture);
            }
        }
        
        public static string TheSwordTrial {
            get {
                return ResourceManager.GetString("TheSwordTrial", resourceCulture);
            }
        }
        
        public static string ThisHasGem {
            get {
                return ResourceManager.GetString("ThisHasGem", resourceCulture);
            }
        }
        
        public static string ThisIsEgg {
            get {
                return ResourceManager.GetString("ThisIsEgg", resourceCulture);
            }
        }
        
        public static string ThisIsFood {
            get {
                return ResourceManager.GetString("ThisIsFood", resourceCulture);
            }
        }
        
        public static string ThisisGem {
            get {
                return ResourceManager.GetString("ThisisGem", resourceCulture);
            }
        }
        
        public static string ThisIsNest {
            get {
                return ResourceManager.GetString("ThisIsNest", resourceCulture);
            }
        }
        
        public static string Thorny_Devourer {
            get {
                return ResourceManager.GetString("Thorny_Devourer", resourceCulture);
            }
        }
        
        public static string Thorny_Lion {
            get {
                return ResourceManager.GetString("Thorny_Lion", resourceCulture);
            }
        }
        
        public static string Three_Ghosts {
            get {
                return ResourceManager.GetString("Three_Ghosts", resourceCulture);
            }
        }
        
        public static string Three_Hungry_Bears {
            get {
                return ResourceManager.GetString("Three_Hungry_Bears", resourceCulture);
            }
        }
        
        public static string Three_Little_Pigs {
            get {
                return ResourceManager.GetString("Three_Little_Pigs", resourceCulture);
            }
        }
        
        public static string Tiger {
            get {
                return ResourceManager.GetString("Tiger", resourceCulture);
            }
        }
        
        public static string Tikiricky {
            get {
                return ResourceManager.GetString("Tikiricky", resourceCulture);
            }
        }
        
        public static string Time {
            get {
                return ResourceManager.GetString("Time", resourceCulture);
            }
        }
        
        public static string Time_Honored_School_of_Magic {
            get {
                return ResourceManager.GetString("Time_Honored_School_of_Magic", resourceCulture);
            }
        }
        
        public static string Time_Traveler_Ash {
            get {
                return ResourceManager.GetString("Time_Traveler_Ash", resourceCulture);
            }
        }
        
        public static string Timmy_Suprino {
            get {
                return ResourceManager.GetString("Timmy_Suprino", resourceCulture);
            }
        }
        
        public static string Tinck {
            get {
                return ResourceManager.GetString("Tinck", resourceCulture);
            }
        }
        
        public static string Tinvalid {
            get {
                return ResourceManager.GetString("Tinvalid", resourceCulture);
            }
        }
        
        public static string Toilet_Paper {
            get {
                return ResourceManager.GetString("Toilet_Paper", resourceCulture);
            }
        }
        
        public static string ToiletKey {
            get {
                return ResourceManager.GetString("ToiletKey", resourceCulture);
            }
        }
        
        public static string Tooth_Fairy {
            get {
                return ResourceManager.GetString("Tooth_Fairy", resourceCulture);
            }
        }
        
        public static string Toothey {
            get {
                return ResourceManager.GetString("Toothey", resourceCulture);
            }
        }
        
        public static string Toppled_One {
            get {
                return ResourceManager.GetString("Toppled_One", resourceCulture);
            }
        }
        
        public static string Torso {
            get {
                return ResourceManager.GetString("Torso", resourceCulture);
            }
        }
        
        public static string Torturiel {
            get {
                return ResourceManager.GetString("Torturiel", resourceCulture);
            }
        }
        
        public static string Total_Bull {
            get {
                return ResourceManager.GetString("Total_Bull", resourceCulture);
            }
        }
        
        public static string Tower {
            get {
                return ResourceManager.GetString("Tower", resourceCulture);
            }
        }
        
        public static string Toxic_Dragon {
            get {
                return ResourceManager.GetString("Toxic_Dragon", resourceCulture);
            }
        }
        
        public static string Toxic_Tree {
            get {
                return ResourceManager.GetString("Toxic_Tree", resourceCulture);
            }
        }
        
        public static string ToxicFountainCure {
            get {
                return ResourceManager.GetString("ToxicFountainCure", resourceCulture);
            }
        }
        
        public static string Trace {
            get {
                return ResourceManager.GetString("Trace", resourceCulture);
            }
        }
        
        public static string Treasure_Chest {
            get {
                return ResourceManager.GetString("Treasure_Chest", resourceCulture);
            }
        }
        
        public static string treasureLevel {
            get {
                return ResourceManager.GetString("treasureLevel", resourceCulture);
            }
        }
        
        public static string Trickeribooks_Cheatinchild {
            get {
                return ResourceManager.GetString("Trickeribooks_Cheatinchild", resourceCulture);
            }
        }
        
        public static string Tritosting {
            get {
                return ResourceManager.GetString("Tritosting", resourceCulture);
            }
        }
        
        public static string Troll_Trio {
            get {
                return ResourceManager.GetString("Troll_Trio", resourceCulture);
            }
        }
        
        public static string Tropical_Island_Inspector {
            get {
                return ResourceManager.GetString("Tropical_Island_Inspector", resourceCulture);
            }
        }
        
        public static string TryAgainIn {
            get {
                return ResourceManager.GetString("TryAgainIn", resourceCulture);
            }
        }
        
        public static string TunyGhost {
            get {
                return ResourceManager.GetString("TunyGhost", resourceCulture);
            }
        }
        
        public static string TurmErfolg {
            get {
                return ResourceManager.GetString("TurmErfolg", resourceCulture);
            }
        }
        
        public static string TurmNiederlage {
            get {
                return ResourceManager.GetString("TurmNiederlage", resourceCulture);
            }
        }
        
        public static string Twilight_Alien {
            get {
                return ResourceManager.GetString("Twilight_Alien", resourceCulture);
            }
        }
        
        public static string Twister {
            get {
                return ResourceManager.GetString("Twister", resourceCulture);
            }
        }
        
        public static string Ugly_Chick {
            get {
                return ResourceManager.GetString("Ugly_Chick", resourceCulture);
            }
        }
        
        public static string Ugly_Gremlin {
            get {
                return ResourceManager.GetString("Ugly_Gremlin", resourceCulture);
            }
        }
        
        public static string unbekannterBildschirm {
            get {
                return ResourceManager.GetString("unbekannterBildschirm", resourceCulture);
            }
        }
        
        public static string Undead {
            get {
                return ResourceManager.GetString("Undead", resourceCulture);
            }
        }
        
        public static string Undead_Army {
            get {
                return ResourceManager.GetString("Undead_Army", resourceCulture);
            }
        }
        
        public static string UnderTrace {
            get {
                return ResourceManager.GetString("UnderTrace", resourceCulture);
            }
        }
        
        public static string Underworld {
            get {
                return ResourceManager.GetString("Underworld", resourceCulture);
            }
        }
        
        public static string UnderworldALU {
            get {
                return ResourceManager.GetString("UnderworldALU", resourceCulture);
            }
        }
        
        public static string UnderworldBuildingUpgrade {
            get {
                return ResourceManager.GetString("UnderworldBuildingUpgrade", resourceCulture);
            }
        }
        
        public static string UnderworldBuildingUpgradeFinished {
            get {
                return ResourceManager.GetString("UnderworldBuildingUpgradeFinished", resourceCulture);
            }
        }
        
        public static string UnderworldFavoriteRenamed {
            get {
                return ResourceManager.GetString("UnderworldFavoriteRenamed", resourceCulture);
            }
        }
        
        public static string UnderworldGate {
            get {
                return ResourceManager.GetString("UnderworldGate", resourceCulture);
            }
        }
        
        public static string UnderworldGladiatorTrainer {
            get {
                return ResourceManager.GetString("UnderworldGladiatorTrainer", resourceCulture);
            }
        }
        
        public static string UnderworldGoblin {
            get {
                return ResourceManager.GetString("UnderworldGoblin", resourceCulture);
            }
        }
        
        public static string UnderworldGoblinPit {
            get {
                return ResourceManager.GetString("UnderworldGoblinPit", resourceCulture);
            }
        }
        
        public static string UnderworldGold {
            get {
                return ResourceManager.GetString("UnderworldGold", resourceCulture);
            }
        }
        
        public static string UnderworldGoldCapReached {
            get {
                return ResourceManager.GetString("UnderworldGoldCapReached", resourceCulture);
            }
        }
        
        public static string UnderworldGoldPit {
            get {
                return ResourceManager.GetString("UnderworldGoldPit", resourceCulture);
            }
        }
        
        public static string UnderworldHeartOfDarkness {
            get {
                return ResourceManager.GetString("UnderworldHeartOfDarkness", resourceCulture);
            }
        }
        
        public static string UnderworldKeeper {
            get {
                return ResourceManager.GetString("UnderworldKeeper", resourceCulture);
            }
        }
        
        public static string UnderworldSoulExtractor {
            get {
                return ResourceManager.GetString("UnderworldSoulExtractor", resourceCulture);
            }
        }
        
        public static string UnderworldSouls {
            get {
                return ResourceManager.GetString("UnderworldSouls", resourceCulture);
            }
        }
        
        public static string UnderworldStartFight {
            get {
                return ResourceManager.GetString("UnderworldStartFight", resourceCulture);
            }
        }
        
        public static string UnderworldSuggestionError {
            get {
                return ResourceManager.GetString("UnderworldSuggestionError", resourceCulture);
            }
        }
        
        public static string UnderworldTimeMachine {
            get {
                return ResourceManager.GetString("UnderworldTimeMachine", resourceCulture);
            }
        }
        
        public static string UnderworldTortureChamber {
            get {
                return ResourceManager.GetString("UnderworldTortureChamber", resourceCulture);
            }
        }
        
        public static string UnderworldTroll {
            get {
                return ResourceManager.GetString("UnderworldTroll", resourceCulture);
            }
        }
        
        public static string UnderworldTrollBlock {
            get {
                return ResourceManager.GetString("UnderworldTrollBlock", resourceCulture);
            }
        }
        
        public static string Ungorth_the_Merciless {
            get {
                return ResourceManager.GetString("Ungorth_the_Merciless", resourceCulture);
            }
        }
        
        public static string Unhere {
            get {
                return ResourceManager.GetString("Unhere", resourceCulture);
            }
        }
        
        public static string Unholy_Monk {
            get {
                return ResourceManager.GetString("Unholy_Monk", resourceCulture);
            }
        }
        
        public static string Unicorn {
            get {
                return ResourceManager.GetString("Unicorn", resourceCulture);
            }
        }
        
        public static string UnicornWhisperer {
            get {
                return ResourceManager.GetString("UnicornWhisperer", resourceCulture);
            }
        }
        
        public static string Unikor {
            get {
                return ResourceManager.GetString("Unikor", resourceCulture);
            }
        }
        
        public static string Unknown {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }
        
        public static string Unrepentant_Penitent {
            get {
                return ResourceManager.GetString("Unrepentant_Penitent", resourceCulture);
            }
        }
        
        public static string Unspeakable {
            get {
                return ResourceManager.GetString("Unspeakable", resourceCulture);
            }
        }
        
        public static string upgradedGuildPet {
            get {
                return ResourceManager.GetString("upgradedGuildPet", resourceCulture);
            }
        }
        
        public static string UpdateObsoleteFileNotDeleted {
            get {
                return ResourceManager.GetString("UpdateObsoleteFileNotDeleted", resourceCulture);
            }
        }
        
        public static string UpdateFileNameVersionMismatch {
            get {
                return ResourceManager.GetString("UpdateFileNameVersionMismatch", resourceCulture);
            }
        }
        
        public static string UpdateCouldNotBeDownloaded {
            get {
                return ResourceManager.GetString("UpdateCouldNotBeDownloaded", resourceCulture);
            }
        }
        
        public static string UnsupportedPlatform {
            get {
                return ResourceManager.GetString("UnsupportedPlatform", resourceCulture);
            }
        }
        
        public static string Urcsi_the_Uruk {
            get {
                return ResourceManager.GetString("Urcsi_the_Uruk", resourceCulture);
            }
        }
        
        public static string UsedGlass {
            get {
                return ResourceManager.GetString("UsedGlass", resourceCulture);
            }
        }
        
        public static string UsedHolyGrail {
            get {
                return ResourceManager.GetString("UsedHolyGrail", resourceCulture);
            }
        }
        
        public static string Useless_Livestock {
            get {
                return ResourceManager.GetString("Useless_Livestock", resourceCulture);
            }
        }
        
        public static string User {
            get {
                return ResourceManager.GetString("User", resourceCulture);
            }
        }
        
        public static string Valaraukar {
            get {
                return ResourceManager.GetString("Valaraukar", resourceCulture);
            }
        }
        
        public static string Valkyrie {
            get {
                return ResourceManager.GetString("Valkyrie", resourceCulture);
            }
        }
        
        public static string Variablo {
            get {
                return ResourceManager.GetString("Variablo", resourceCulture);
            }
        }
        
        public static string verkaufen {
            get {
                return ResourceManager.GetString("verkaufen", resourceCulture);
            }
        }
        
        public static string verloren {
            get {
                return ResourceManager.GetString("verloren", resourceCulture);
            }
        }
        
        public static string VerzauberungAngewendet {
            get {
                return ResourceManager.GetString("VerzauberungAngewendet", resourceCulture);
            }
        }
        
        public static string VerzauberungAngewendetCompanion {
            get {
                return ResourceManager.GetString("VerzauberungAngewendetCompanion", resourceCulture);
            }
        }
        
        public static string Verzauberungzuteuer {
            get {
                return ResourceManager.GetString("Verzauberungzuteuer", resourceCulture);
            }
        }
        
        public static string VerzauberungzuteuerCompanion {
            get {
                return ResourceManager.GetString("VerzauberungzuteuerCompanion", resourceCulture);
            }
        }
        
        public static string Vicious_Gnome {
            get {
                return ResourceManager.GetString("Vicious_Gnome", resourceCulture);
            }
        }
        
        public static string Voodoo_Master {
            get {
                return ResourceManager.GetString("Voodoo_Master", resourceCulture);
            }
        }
        
        public static string Voodoo_Skeleton {
            get {
                return ResourceManager.GetString("Voodoo_Skeleton", resourceCulture);
            }
        }
        
        public static string Waffenladen {
            get {
                return ResourceManager.GetString("Waffenladen", resourceCulture);
            }
        }
        
        public static string LogExpeditionWaitingForSlots {
            get {
                return ResourceManager.GetString("LogExpeditionWaitingForSlots", resourceCulture);
            }
        }
        
        public static string Walrophin {
            get {
                return ResourceManager.GetString("Walrophin", resourceCulture);
            }
        }
        
        public static string Wandering_Street_Warrior {
            get {
                return ResourceManager.GetString("Wandering_Street_Warrior", resourceCulture);
            }
        }
        
        public static string War_ogre_of_war {
            get {
                return ResourceManager.GetString("War_ogre_of_war", resourceCulture);
            }
        }
        
        public static string Warbling_Birdie {
            get {
                return ResourceManager.GetString("Warbling_Birdie", resourceCulture);
            }
        }
        
        public static string Warn {
            get {
                return ResourceManager.GetString("Warn", resourceCulture);
            }
        }
        
        public static string WarnNoGuildFightStarted {
            get {
                return ResourceManager.GetString("WarnNoGuildFightStarted", resourceCulture);
            }
        }
        
        public static string Warrior {
            get {
                return ResourceManager.GetString("Warrior", resourceCulture);
            }
        }
        
        public static string Water {
            get {
                return ResourceManager.GetString("Water", resourceCulture);
            }
        }
        
        public static string Water_Glompf {
            get {
                return ResourceManager.GetString("Water_Glompf", resourceCulture);
            }
        }
        
        public static string Watnake {
            get {
                return ResourceManager.GetString("Watnake", resourceCulture);
            }
        }
        
        public static string Waves {
            get {
                return ResourceManager.GetString("Waves", resourceCulture);
            }
        }
        
        public static string wcFlush {
            get {
                return ResourceManager.GetString("wcFlush", resourceCulture);
            }
        }
        
        public static string wcPut {
            get {
                return ResourceManager.GetString("wcPut", resourceCulture);
            }
        }
        
        public static string Weapon {
            get {
                return ResourceManager.GetString("Weapon", resourceCulture);
            }
        }
        
        public static string WellMeaning_Fairy {
            get {
                return ResourceManager.GetString("WellMeaning_Fairy", resourceCulture);
            }
        }
        
        public static string Werewolf {
            get {
                return ResourceManager.GetString("Werewolf", resourceCulture);
            }
        }
        
        public static string werfeItemInHexenkessel {
            get {
                return ResourceManager.GetString("werfeItemInHexenkessel", resourceCulture);
            }
        }
        
        public static string WheelOfFortuneResponse {
            get {
                return ResourceManager.GetString("WheelOfFortuneResponse", resourceCulture);
            }
        }
        
        public static string WheelOfFurtune {
            get {
                return ResourceManager.GetString("WheelOfFurtune", resourceCulture);
            }
        }
        
        public static string Wild_Sod {
            get {
                return ResourceManager.GetString("Wild_Sod", resourceCulture);
            }
        }
        
        public static string Wind_Elemental {
            get {
                return ResourceManager.GetString("Wind_Elemental", resourceCulture);
            }
        }
        
        public static string Winner_s_Podium {
            get {
                return ResourceManager.GetString("Winner_s_Podium", resourceCulture);
            }
        }
        
        public static string Witch {
            get {
                return ResourceManager.GetString("Witch", resourceCulture);
            }
        }
        
        public static string Witches_Brew {
            get {
                return ResourceManager.GetString("Witches_Brew", resourceCulture);
            }
        }
        
        public static string WithGem {
            get {
                return ResourceManager.GetString("WithGem", resourceCulture);
            }
        }
        
        public static string WoFV2Used {
            get {
                return ResourceManager.GetString("WoFV2Used", resourceCulture);
            }
        }
        
        public static string Wood {
            get {
                return ResourceManager.GetString("Wood", resourceCulture);
            }
        }
        
        public static string Wood_Large {
            get {
                return ResourceManager.GetString("Wood_Large", resourceCulture);
            }
        }
        
        public static string Wood_Small {
            get {
                return ResourceManager.GetString("Wood_Small", resourceCulture);
            }
        }
        
        public static string Work {
            get {
                return ResourceManager.GetString("Work", resourceCulture);
            }
        }
        
        public static string Workshop_of_the_Hunters_of_the_Undead {
            get {
                return ResourceManager.GetString("Workshop_of_the_Hunters_of_the_Undead", resourceCulture);
            }
        }
        
        public static string WriteLogFileError {
            get {
                return ResourceManager.GetString("WriteLogFileError", resourceCulture);
            }
        }
        
        public static string X_treme_Investigators {
            get {
                return ResourceManager.GetString("X_treme_Investigators", resourceCulture);
            }
        }
        
        public static string XP {
            get {
                return ResourceManager.GetString("XP", resourceCulture);
            }
        }
        
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
        
        public static string Yeti {
            get {
                return ResourceManager.GetString("Yeti", resourceCulture);
            }
        }
        
        public static string You_Should_Know_Who_ {
            get {
                return ResourceManager.GetString("You_Should_Know_Who_", resourceCulture);
            }
        }
        
        public static string Yum_Yum_Man {
            get {
                return ResourceManager.GetString("Yum_Yum_Man", resourceCulture);
            }
        }
        
        public static string Zauberladen {
            get {
                return ResourceManager.GetString("Zauberladen", resourceCulture);
            }
        }
        
        public static string zielSkillRatio {
            get {
                return ResourceManager.GetString("zielSkillRatio", resourceCulture);
            }
        }
        
        public static string Zombie {
            get {
                return ResourceManager.GetString("Zombie", resourceCulture);
            }
        }
        
        public static string Zombie_Berserker {
            get {
                return ResourceManager.GetString("Zombie_Berserker", resourceCulture);
            }
        }
        
        public static string Zsombey {
            get {
                return ResourceManager.GetString("Zsombey", resourceCulture);
            }
        }

        public static string LogExpeditionStateMissing {
            get {
                return ResourceManager.GetString("LogExpeditionStateMissing", resourceCulture);
            }
        }

        public static string LogUnknownExpeditionStage {
            get {
                return ResourceManager.GetString("LogUnknownExpeditionStage", resourceCulture);
            }
        }

        public static string LogPreferenceLockedToday {
            get {
                return ResourceManager.GetString("LogPreferenceLockedToday", resourceCulture);
            }
        }

        public static string LogPreferenceChangeFailed {
            get {
                return ResourceManager.GetString("LogPreferenceChangeFailed", resourceCulture);
            }
        }
    }
}
