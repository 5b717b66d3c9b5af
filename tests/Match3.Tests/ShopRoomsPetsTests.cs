/*
 * Plays shop, room and pet flows through Player commands and checks the screen text together with
 * GameData, RoomItemManager and PetNavigator state. Player.Buy(tab, index) returns the screen
 * after a purchase, which lets the tests follow costs, room limits, stars and counters. The pet
 * test goes through the camera and the navigator to turn a floor point into a tap, then checks
 * where the pet ends up and how it is fed.
 */
using System;
using System.Linq;
using PetsM3;
using UnityEngine;
using Xunit;

/// <summary>The shop, the rooms and the pets.</summary>
public class ShopRoomsPetsTests
{
    [Fact]
    public void BuyingTakesTheCostAndPlacesTheItemWithinTheLimits()
    {
        // In this test silver totals 2500. The lamp leaves 2250, so it costs 250. Three cats and
        // three more lamps then bring silver to exactly 0, which also matches the 2500 MONEY_SPENT
        // checked at the end.
        Player.MenuAtLevel(0, 1500);
        string shop = Player.Do("click ShopButton", "show");
        Assert.Matches(@"\[ShopItem#1\]\s+Icon: picture Chair\s+Cost: 100", shop);
        // At level 0, the table carries the "*" mark and stays locked until level 1.
        Assert.Matches(@"\[ShopItem#3\] \*\s+Icon: picture Table\s+RequiredLevel: Opens in 1 \| level", shop);
        Assert.Matches(@"Header Text: Inventory[\s\S]*Empty: Empty", Player.Do("click StoreTab", "show"));
        string info = Player.Do("click InteriorsTab", "click ShopItem#2", "show");
        Assert.Contains("Name: Lamp", info);
        Assert.Contains("Glory: +50 to glory", info);

        string screen = Player.Do("click Buy", "wait 1", "show");
        Assert.Contains("Silver: 2250", screen);
        Assert.Matches(@"Room 2000: Lamp \(", screen);
        Assert.DoesNotContain("(window)", screen);
        for (int i = 0; i < 3; i++)
        {
            Player.Buy("AnimalsTab", 1);
        }
        // The fourth cat is refused because the room is full, not because of money.
        screen = Player.Buy("AnimalsTab", 1);
        Assert.Contains("Message: There are as many cats in this room as it can hold.", screen);
        Player.Do("click Close", "click Close", "click Close");
        for (int i = 0; i < 3; i++)
        {
            Player.Buy("InteriorsTab", 2);
        }
        Assert.Equal(0, GameData.instance.silverMoney);

        // A fifth lamp fails for lack of money, and nothing is charged or placed.
        screen = Player.Buy("InteriorsTab", 2);
        Assert.Contains("Message: Not enough money.", screen);
        Assert.Equal(0, GameData.instance.silverMoney);
        // The seven room items are four lamps and three cats.
        Assert.Equal(7, GameData.instance.GetApartmentItems(2000).Count);
        Assert.Equal(2500, GameData.instance.GetCounterValue("MONEY_SPENT"));
    }

    [Fact]
    public void RoomsOpenByStarsAndChangeTheShownRoom()
    {
        Player.MenuAtLevel(3, 14000);
        string homes = Player.Do("click RoomsButton", "show");
        Assert.Matches(@"Name: Room1\s+Stars: 0/3", homes);
        Assert.Matches(@"Name: Room2\s+Stars: 0/2\s+Locked: locked", homes);
        Assert.Contains("Message: You need 2 stars to open this room.", Player.Do("click Home#2", "show"));
        Player.Do("click Close", "click CloseHomes");

        // Twenty-five sofas from InteriorsTab item 4 earn the 2 stars that Room2 asks for.
        for (int i = 0; i < 25; i++)
        {
            Player.Buy("InteriorsTab", 4);
        }
        Assert.Equal(2, GameData.instance.GetStarsCount());
        homes = Player.Do("click RoomsButton", "click Home#2", "wait 1", "show");
        // Once unlocked, Room2 shows its own star goal of 0/3 and loses the locked marker.
        Assert.Matches(@"Name: Room2\s+Stars: 0/3\s", homes);
        Assert.DoesNotContain("Locked: locked", homes);
        Assert.Equal(1, GameData.instance.GetCounterValue("ROOM_UNLOCKED"));

        // A second click on the now-open room makes it the shown room (2001, still empty).
        // Returning to Home#1 shows room 2000 again with its sofas.
        string screen = Player.Do("click Home#2", "wait 2", "show");
        Assert.Contains("RoomThumbnail: picture Room2001", screen);
        Assert.Contains("Room 2001: empty", screen);
        screen = Player.Do("click RoomsButton", "click Home#1", "wait 2", "show");
        Assert.Contains("RoomThumbnail: picture Room2000", screen);
        // Splitting on "Sofa (" gives one more piece than there are matches, so subtracting 1
        // counts the sofas.
        Assert.Equal(25, screen.Split("Sofa (").Length - 1);
    }

    [Fact]
    public void APetSpeaksWalksToAFreeCellAndIsFedWhenHungry()
    {
        Player.Menu();
        string screen = Player.Do("click ShopButton", "click AnimalsTab", "click ShopItem#1", "click Buy", "wait 1", "show");
        Assert.Contains("Text: Hi! This is my new home.", screen);
        Assert.Contains("<LaserToggle: off>", screen);

        RoomItemManager room = RoomItemManager.instance;
        RoomItem cat = room.GetComponentsInChildren<RoomItem>().Single();
        // The target lies on the side of the room opposite the cat in x, and at 0.9 or 0.1
        // depending on whether the cat's z is past 2, so the goal cell differs from the start
        // cell.
        Vector3 target = room.GetFloorPosition(cat.transform.position.x > 0f ? -1.8f : 1.8f, cat.transform.position.z > 2f ? 0.9f : 0.1f);
        Vector2i start = PetNavigator.instance.GetCellByPosition(cat.transform.position);
        Vector3 point = Camera.main.WorldToScreenPoint(target);
        // A drag that starts and ends on the same screen point acts as a tap there while the laser
        // is on.
        Player.Do("click LaserToggle", "drag " + (int)point.x + " " + (int)point.y + " " + (int)point.x + " " + (int)point.y, "wait 0.5");
        Vector2i goal = PetNavigator.instance.GetClosestFreeCellByPosition(target);
        Assert.NotEqual(start, goal);
        // Only x and z are compared, with a squared distance under 0.5, so any height difference
        // is ignored.
        Vector3 offset = PetNavigator.instance.GetPathPosition(goal, 0f) - cat.transform.position;
        Assert.True(offset.x * offset.x + offset.z * offset.z < 0.5f, "The cat stands " + offset + " from its goal");

        // The feeding time comes: on the player's return the pet asks for food and eats.
        GameData.instance.nextFeedingTime = DateTime.UtcNow.AddSeconds(-1);
        // Seeding Random before the pause makes the random choices after the resume repeat on
        // every run.
        UnityEngine.Random.InitState(3);
        screen = Player.Do("pause", "resume", "wait 1.5", "show");
        Assert.Contains("(bubble) PetHungerMessage", screen);
        // The pet starts eating within a second of asking, and it has finished four seconds later.
        Assert.Contains("eating", Player.Do("wait 1", "show"));
        Assert.DoesNotContain("eating", Player.Do("wait 4", "show"));
        Assert.False(GameData.instance.IsTimeToFeed());
        // The next meal comes 1 to 2 minutes later.
        Assert.InRange((GameData.instance.nextFeedingTime - DateTime.UtcNow).TotalSeconds, 65, 120);
    }
}
