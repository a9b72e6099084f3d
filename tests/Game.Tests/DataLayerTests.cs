/*
 * Checks two readers of server data: ServiceBasicData, which turns a JSON reply into a result
 * flag, version and message, and CardMapper, which StaticDataProvider uses to build Card objects
 * with per-level stats and skills from XML.
 */
using System.Collections.Generic;
using DorvaDex.Data;
using LanviMex.Data;
using Xunit;

public class DataLayerTests
{
    [Fact]
    public void ServerReplyResultMessagesAndCredentials()
    {
        // A reply with no "result" key counts as success, and one with no "result_message" gives
        // an empty message rather than null.
        ServiceBasicData ok = new ServiceBasicData(new JSONObject("{\"time\":\"1700000000\",\"version\":\"1.2\"}"));
        Assert.True(ok.Result);
        Assert.Equal("1.2", ok.Version);
        Assert.Equal(string.Empty, ok.ResultMessage);

        ServiceBasicData failed = new ServiceBasicData(new JSONObject("{\"result\":false,\"result_message\":[\"Not enough gold\",\"not_enough_gold\"]}"));
        Assert.False(failed.Result);
        Assert.Equal("Not enough gold", failed.ResultMessage);
        // Three message parts come back joined with no separator, so "a", "b" and "c" give "abc",
        // while the two-part reply above yields only its first part.
        Assert.Equal("abc", new ServiceBasicData(new JSONObject("{\"result_message\":[\"a\",\"b\",\"c\"]}")).ResultMessage);

        // The invalid_credentials flag replaces the reply's version of "1.2" with "INVALID
        // CREDENTIALS", and the result stays false.
        ServiceBasicData refused = new ServiceBasicData(new JSONObject("{\"result\":false,\"invalid_credentials\":1,\"version\":\"1.2\"}"));
        Assert.False(refused.Result);
        Assert.Equal("INVALID CREDENTIALS", refused.Version);
    }

    [Fact]
    public void CardMapperReadsCardsWithLevelStatsAndSkills()
    {
        string xml = @"<data>
  <card><id>7</id><name>Scout</name><rarity>2</rarity><maxLevel>2</maxLevel><isCommander>0</isCommander><trait>fast</trait>
    <stats><level>1</level><attack>3</attack><health>10</health><skill><skillID>strike</skillID><x>2</x></skill></stats>
    <stats><level>2</level><attack>4</attack><health>12</health><skill><skillID>strike</skillID><x>3</x></skill><skill><skillID>heal</skillID><x>1</x><y>2</y></skill></stats>
  </card>
  <card><id>9</id><name>Boss</name><isCommander>1</isCommander><fightPoseAsset><assetName>boss_fight</assetName><assetBundleID>4</assetBundleID></fightPoseAsset></card>
</data>";
        List<Card> cards = new StaticDataProvider<Card, CardMapper>(xml).SelectAll();

        Assert.Equal(2, cards.Count);
        Card scout = cards[0];
        Assert.Equal("Scout", scout.Name);
        // Rarity 2 is described as "rare", and isCommander values 0 and 1 map to false and true.
        Assert.Equal("rare", scout.RarityDescription);
        Assert.False(scout.IsCommander);
        Assert.Equal(new List<string> { "fast" }, scout.Traits);
        Assert.Null(scout.FightPoseAsset);
        Assert.Equal(4, scout.getLevel(2).Attack);
        Assert.Equal(3, scout.getLevel(2).Skills[0].X);
        // A skill's x is read as a number, while y stays a string.
        Assert.Equal("2", scout.getLevel(2).Skills[1].Y);
        // GetSkills lists "strike" once, although both levels carry it.
        Assert.Equal(new List<string> { "strike", "heal" }, scout.GetSkills());

        Card boss = cards[1];
        Assert.True(boss.IsCommander);
        Assert.Equal("boss_fight", boss.FightPoseAsset.assetName);
        Assert.Equal(4, boss.FightPoseAsset.assetBundleID);
        // With no assetScale in the XML, the pose asset's scale is 1.
        Assert.Equal(1f, boss.FightPoseAsset.assetScale);
    }
}
