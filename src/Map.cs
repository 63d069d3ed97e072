/*
 * Holds per-level data and persists the whole level list as a binary file under the app's
 * persistent data folder. GetLevels is the entry point: it loads the list, or, when no file
 * exists, builds 500 default levels and writes them at once, so later calls read the saved file.
 * Loading goes through a binder that rejects any type other than the list, level, level array and
 * int array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

[System.Serializable]
public class Map {
    public int LevelNumber;

    public int TargetScore;
    public float LimitTime;
    public int Freeze;

    public int CountBombs;
    public int CountStripes;
    public int CountCross;

    public int[] ColorsOfFruits = new int[5];

    public int Stars;

    public bool Locked;
    public bool Win;

    public int BestScore;
}

sealed class MapSerializationBinder : SerializationBinder {
    private static readonly Type[] AllowedTypes = { typeof(List<Map>), typeof(Map), typeof(Map[]), typeof(int[]) };

    /// <summary>
    /// Each type name in the stream is matched on full name only, ignoring the assembly name; any
    /// other type aborts the load with a SerializationException.
    /// </summary>
    public override Type BindToType(string assemblyName, string typeName) {
        foreach (Type allowedType in AllowedTypes) {
            if (allowedType.FullName == typeName) {
                return allowedType;
            }
        }
        throw new SerializationException("Unexpected type in level data: " + typeName);
    }
}

public class FileUtils {
    private readonly string _path;
    private readonly string _folderName;

    /// <summary>
    /// The path is persistentDataPath/folder/file; the folder name is kept so SaveAllLevels can
    /// create the directory.
    /// </summary>
    public FileUtils(string curFolderName, string curFileName) {
        _folderName = curFolderName;
        _path = Application.persistentDataPath + "/" + curFolderName + "/" + curFileName;
    }

    private List<Map> LoadListOfMaps() {
        // A missing file returns null, which GetLevels takes as the signal to generate defaults.
        if (!File.Exists(_path)) {
            Debug.Log("=== FileUtils === nothing to load ===");
            return null;
        }

        List<Map> tempListOfMaps = new List<Map>();

        BinaryFormatter binaryFormatter = new BinaryFormatter();
        binaryFormatter.Binder = new MapSerializationBinder();
        FileStream filestream = File.Open(_path, FileMode.Open);
        // The stream is closed in finally, so a rejected type or corrupt file still releases it
        // while the exception propagates.
        try {
            tempListOfMaps = (List<Map>)binaryFormatter.Deserialize(filestream);
        }
        finally {
            filestream.Close();
        }

        return tempListOfMaps;
    }

    public List<Map> GetLevels() {
        List<Map> listOfMaps = LoadListOfMaps();
        if (listOfMaps == null) {
            listOfMaps = GenerateDefaultListOfMaps();
            SaveAllLevels(listOfMaps);
        }
        return listOfMaps;
    }

    private List<Map> GenerateDefaultListOfMaps() {
        int tempCountLevels = 500;

        int[] tempIndexColors = { 1, 2, 3, 4, 5, 6 };
        List<int[]> tempColorsOfFruits = new List<int[]>();

        // Each level gets five of the six color indices, dropping one chosen at random, and tempK
        // skips the dropped one. For example, rnd = 2 yields {1, 2, 4, 5, 6}, and rnd = 5 yields
        // {1, 2, 3, 4, 5}.
        for (int k = 0; k < tempCountLevels; k++) {
            int rnd = UnityEngine.Random.Range(0, tempIndexColors.Length);
            int[] tempArray = new int[tempIndexColors.Length - 1];

            int tempK = 0;
            for (int i = 0; i < tempArray.Length; i++) {
                if (tempK == rnd) tempK++;
                tempArray[i] = tempIndexColors[tempK];
                tempK++;
            }
            tempColorsOfFruits.Add(tempArray);
        }

        // The 21 target scores here and the 21 freeze values below cover levels 1 to 21; later
        // levels are extrapolated.
        List<int> tempScores = new List<int>();
        tempScores.Add(1500);
        tempScores.Add(1600);
        tempScores.Add(1700);
        tempScores.Add(1800);
        tempScores.Add(2000);
        tempScores.Add(2200);
        tempScores.Add(2300);
        tempScores.Add(2600);
        tempScores.Add(2900);
        tempScores.Add(3000);
        tempScores.Add(3200);
        tempScores.Add(3300);
        tempScores.Add(3600);
        tempScores.Add(3800);
        tempScores.Add(4000);
        tempScores.Add(4200);
        tempScores.Add(4300);
        tempScores.Add(4400);
        tempScores.Add(4500);
        tempScores.Add(4600);
        tempScores.Add(4700);

        List<int> tempFreeze = new List<int>();
        tempFreeze.Add(1);
        tempFreeze.Add(1);
        tempFreeze.Add(1);
        tempFreeze.Add(2);
        tempFreeze.Add(2);
        tempFreeze.Add(2);
        tempFreeze.Add(2);
        tempFreeze.Add(2);
        tempFreeze.Add(3);
        tempFreeze.Add(3);
        tempFreeze.Add(3);
        tempFreeze.Add(3);
        tempFreeze.Add(3);
        tempFreeze.Add(3);
        tempFreeze.Add(4);
        tempFreeze.Add(4);
        tempFreeze.Add(4);
        tempFreeze.Add(4);
        tempFreeze.Add(4);
        tempFreeze.Add(4);
        tempFreeze.Add(4);

        List<Map> tempList = new List<Map>();
        for (int l = 0; l < tempCountLevels; l++) {
            Map tempMap = new Map();
            tempMap.LevelNumber = l + 1;
            // The time limit grows by 2 per level: level 1 gets 61 and level 500 gets 61 + 499 * 2
            // = 1059.
            tempMap.LimitTime = 61 + l * 2;
            tempMap.ColorsOfFruits = tempColorsOfFruits[l];
            
            if (l < tempScores.Count) {
                tempMap.TargetScore = tempScores[l];
                tempMap.Freeze = tempFreeze[l];
            }
            else {

                // Past the table, the target climbs 100 per level from 4700, so l = 21 needs 4800.
                // Freeze is a random 4 to 6, since the max is exclusive.
                tempMap.TargetScore = tempScores[20] + (l - 20) * 100;
                tempMap.Freeze = UnityEngine.Random.Range(4, 7);
            }

            tempMap.CountCross = 0;
            // Levels 17 and up get 1 or 2 bombs and 2 to 4 stripes; earlier levels get 0 or 1 of
            // each.
            if (l > 15) {
                tempMap.CountBombs = UnityEngine.Random.Range(1, 3);
                tempMap.CountStripes = UnityEngine.Random.Range(2, 5);
            }
            else {
                tempMap.CountBombs = UnityEngine.Random.Range(0, 2);
                tempMap.CountStripes = UnityEngine.Random.Range(0, 2);
            }

            tempMap.Stars = 0;
            tempMap.Win = false;
            // Only level 1 starts unlocked.
            if (l == 0) {
                tempMap.Locked = false;
            }
            else {
                tempMap.Locked = true;
            }

            tempList.Add(tempMap);
        }

        return tempList;
    }

    /// <summary>
    /// A null list is logged and ignored, leaving any existing file untouched.
    /// </summary>
    public void SaveAllLevels(List<Map> ListOfMapsToSave) {
        if (ListOfMapsToSave == null) {
            Debug.Log("=== FileUtils === nothing to save ===");
            return;
        }
        Debug.Log("=== FileUtils === SaveAllLevels ===");

        // The directory is created only when the file is absent; File.Create then overwrites any
        // existing file with the whole list.
        if (!File.Exists(_path)) {
            Directory.CreateDirectory(Application.persistentDataPath + "/" + _folderName);
        }

        BinaryFormatter binaryFormatter = new BinaryFormatter();
        FileStream file = File.Create(_path);
        binaryFormatter.Serialize(file, ListOfMapsToSave);
        file.Close();
    }
}
