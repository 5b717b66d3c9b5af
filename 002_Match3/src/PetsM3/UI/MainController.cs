/*
 * Sets up the room screen and starts the pet's first reaction. Init registers itself and its
 * managers in Main's static fields and clones the homes panel into the canvas. It loads items
 * before rooms, because RoomsManager.Init reads Main.items.data. It then reads Match3.Level
 * results: a win adds that attempt's money and advances the level. The pet is scheduled to dance
 * and react to a win, a failure or a plain welcome one second later. A feeding prompt is also
 * scheduled at start and on resume whenever feeding is due.
 */
using PetsM3.Core;
using PetsM3.Data;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PetsM3.UI
{
    public class MainController : MonoBehaviour
    {
        public GameData gameData;
        public Canvas canvas;
        public ItemsManager items;
        public RoomsManager rooms;
        public HomesPanel homesPanel;
        bool isInited;
       

        /// <summary>
        /// This overload only tracks GameData, swapping in the new instance each time OnLoad fires.
        /// </summary>
        public void Init(GameData gameData)
        {
            this.gameData = gameData;
            gameData.OnLoad += OnLoad;
            Debug.Log("Main init");
        }

        void OnLoad(GameData gameData)
        {
            this.gameData = gameData;
            Debug.Log("OnLoad game data");
        }

        public void Init()
        {
            Main.controller = this;
            // Any canvas set in the inspector is overwritten by the one on MainMenuController's
            // object.
            Main.controller.canvas = MainMenuController.instance.GetComponent<Canvas>(); 
            if (items == null)
            {
                items = new ItemsManager();
            }
            Main.items = items;
            Main.rooms = rooms;
            // The prefab reference is replaced by its clone, which is parented without keeping
            // world position so the UI layout holds.
            homesPanel = Instantiate(homesPanel);
            homesPanel.transform.SetParent(canvas.transform, false);
            homesPanel.Init();
            items.Init("Items");
            rooms.Init();
            Debug.Log("Items count: " + items.data.Count);

            if (GameData.instance.IsTimeToFeed())
                StartCoroutine(DelayedPetReact(Event.EventType.Action, Event.EventName.InitFeeding));

            if (Match3.Level.stats != null)
            {
                StartCoroutine(DelayedPetReact(Event.EventType.Animation, Event.EventName.Dance));
                if (Match3.Level.attempts.Count > 0)
                {
                    // Only the most recent attempt decides the reward and the message.
                    Match3.LevelStatistic stats = Match3.Level.attempts[Match3.Level.attempts.Count - 1];
                    if (stats.is_win)
                    {
                        GameData.instance.silverMoney += stats.totalMoney;
                        GameData.instance.IncrementCounter("MONEY", stats.totalMoney);
                        GameData.instance.IncrementLevel();
                        StartCoroutine(DelayedPetReact(Event.EventType.Message, Event.EventName.win));
                    }
                    else
                    {
                        StartCoroutine(DelayedPetReact(Event.EventType.Message, Event.EventName.fail));
                    }
                }
                // Clearing stats makes a later Init treat the screen as a plain visit instead of
                // reapplying the result.
                Match3.Level.stats = null;
            }
            else
            {
                StartCoroutine(DelayedPetReact(Event.EventType.Message, Event.EventName.welcome));
            }
            isInited = true;
        }

        /// <summary>
        /// Each call runs as its own coroutine, so several reactions can be queued, each one second
        /// after it started.
        /// </summary>
        IEnumerator DelayedPetReact(Event.EventType eventType, Event.EventName eventName)
        {
            yield return new WaitForSeconds(1f);
            PetAI.ReactToEvent(eventType, eventName);
        }

        void OnApplicationPause(bool pauseStatus)
        { 
            // Runs only on resume, once Init has finished and GameData exists and is initialized.
            if (pauseStatus == false && isInited && GameData.instance && GameData.instance.initialized)
            {
                if (GameData.instance.IsTimeToFeed())
                    StartCoroutine(DelayedPetReact(Event.EventType.Action, Event.EventName.InitFeeding));
            }
        }
    }
}
