/*
 * Posts one randomly picked headline to a World's news feed. Each of the twenty numbered headline
 * methods builds a fresh array of lambdas, each returning a fixed headline string, and passes it
 * with the world to ShowRandomNews. That helper draws an index with ModelUtils.IntRand and runs
 * only the chosen lambda. It wraps the text in a ParameterisedString and adds the resulting news
 * item to the world, tied to the world's first disease. No state is kept between calls, so the
 * methods can run in any order and any number of times, and each call adds exactly one item.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Has no fields and only static methods, so it carries no state of its own; everything it does
/// goes through the World passed in.
/// </summary>
public class NewsHeadlineEvents {

    /// <summary>
    /// Picks one entry of newsFunctions and posts it as a news item on w at the given priority. The
    /// priority defaults to 1, and every caller in this class relies on that default. The array
    /// must be non-null and non-empty, and w.diseases must hold at least one entry. Otherwise the
    /// indexing here throws, because an empty array has no valid index.
    /// </summary>
    public static void ShowRandomNews(World w, Func<string>[] newsFunctions, int priority = 1) {
        // The bounds passed are the first and last valid positions, 0 and Length - 1, so a
        // 14-entry list gives IntRand(0, 13). The result is used directly as an array index, so
        // the draw has to stay inside those bounds.
        int newsIndex = ModelUtils.IntRand(0, newsFunctions.Length - 1);
        // Only the selected lambda is invoked, so the other headlines are never evaluated. Its
        // string goes into the ParameterisedString unchanged. The item is linked to w.diseases[0],
        // the first disease in the world's list, whichever disease the caller has in mind, with
        // null as the third argument and priority passed through.
        IGame.NewsItem newNewsItem = new IGame.NewsItem(new ParameterisedString(newsFunctions[newsIndex]()), w.diseases[0], null, priority);
        // Adding the item to the world is the method's only side effect; nothing is returned.
        w.AddNewsItem(newNewsItem);
    }

    /// <summary>
    /// Posts one headline drawn from a list of 21 entries, so the random draw gets the bounds 0 and
    /// 20.
    /// </summary>
    public static void start_news_headlines_1(World w) {
        // A new array is allocated on every call, so the list is the same each time. Adding or
        // removing an entry needs no other change, because ShowRandomNews derives the index bounds
        // from the array length. The entry containing a doubled percent sign is passed as written,
        // so the text shown depends on how ParameterisedString treats percent characters.
        ShowRandomNews(w, new Func<string>[]{
        () => "Computer games industry growing in UK",
        () => "Global recession to end 'soon'",
        () => "Nurse wages soar due to global shortage",
        () => "Mystery woman donates billions to charity",
        () => "Cotton shortage inspires nudity boom",
        () => "Old car tyres 'a key ingredient in children's sweets'",
        () => "Budget airlines plan to remove seats for passengers",
        () => @"'No one predicted this' says man who destroyed Earth",
        () => "Riots in Mexico city 'caused by parking fine'",
        () => "Hat-based economy now 5%% larger than French economy",
        () => "Gun skin market worth more than global GDP",
        () => "Man with a bag says 'stocks always go up'",
        () => "AI Lawyer cites 'Batman (1989)' as key legal precedent",
        () => "'Smart' Toaster requires subscription to toast bread",
        () => "Tailoring competition ends in a tie",
        () => "Peely The Banana takes the stand, slips up on testimony",
        () => "Developer unable to count to 3, reaches Deadlock",
        () => "Billionaire claims dressing as a bat 'is a normal hobby'",
        () => "Cartoonist found dead at home. Details are sketchy",
        () => "Furniture store burns down in 'lava incident'",
        () => "This news headline will self-destruct in 5 seconds",
    });
    }

    /// <summary>
    /// Same pattern with 18 headlines, so the draw becomes IntRand(0, 17).
    /// </summary>
    public static void start_news_headlines_2(World w) {
        // Entries are constant strings. Only the picked lambda runs, so an entry that computed its
        // text would do so only when chosen and only once per call.
        ShowRandomNews(w, new Func<string>[]{
        () => "Spain announces austerity measures",
        () => "Major oil field discovered in Arctic",
        () => "Justin Bibble trampled by fans",
        () => "Major terrorist plot foiled",
        () => "Yoyo attacks becoming more common",
        () => "Safety expert says paper cuts 'can kill'",
        () => "Lemur fur toilet paper 'inhumane'",
        () => "Man covered in essential oils bursts into flames",
        () => "Largest ancient cave drawing discovered in Syria",
        () => "Man claims to have been 'bitten by giant mushroom'",
        () => "Man punches tree to get wood, breaks hand",
        () => "Man arrested for shouting at smart speaker, claims 'it started it'",
        () => "Boring influencer's voice accidentally calms swarm of bees",
        () => "AI model endorses 32 presidential candidates",
        () => "Man sings out of toilet, billions enthralled",
        () => "National Security Advisor accidentally invites Journalist to birthday party",
        () => "Popstar and Football player to get married swiftly",
        () => "School for 'gifted' youngsters underperforms in exams",
    });
    }

    /// <summary>
    /// Draws from 14 headlines, bounds 0 and 13.
    /// </summary>
    public static void start_news_headlines_3(World w) {
        // The last entry has no trailing comma. C# accepts an initialiser either way, but
        // appending an entry after it requires adding a comma first.
        ShowRandomNews(w, new Func<string>[]{
        () => "Euro at 3 month low against dollar",
        () => "Famine feared in South Asia",
        () => "Millions of pre-orders for latest smartphones",
        () => "First 4D film released",
        () => "Far Right party wins seats in European election",
        () => "Woman catches Man Flu",
        () => "Typewriting monkeys produce copy of Shakespeare",
        () => "Flat Earthers claim to have members all over the globe",
        () => "First public chicken crossing declared in Peru",
        () => "Cheese Rolling champion hospitalised",
        () => "Toe Wrestling champion disqualified for 'illegal foot-talon'",
        () => "Teen lost a fight with a spice rack",
        () => "Poll: 9 in 10 men 'confident' they could take a gorilla",
        () => "Pentagon joins '100 men vs. 1 gorilla' debate, sides with men."
    });
    }

    /// <summary>
    /// Draws from 14 headlines, bounds 0 and 13.
    /// </summary>
    public static void start_news_headlines_4(World w) {
        // An entry is selected only by its position. Listing the same text twice would give it two
        // of the possible indices and so two chances per draw.
        ShowRandomNews(w, new Func<string>[]{
        () => "Insurgency continues in Middle East",
        () => "Major Oil discovery in Africa",
        () => "New leader of WHO 'elected'",
        () => "Major filesharing website banned",
        () => "Experts concerned that children not reading enough",
        () => "Miniature black hole 'not a concern', say scientists",
        () => "Priests claim 'asteroid to destroy earth in 4024'",
        () => "Chaos as tick escapes from conference on ticks",
        () => "Llama collecting is 'the new craze'",
        () => "Child befriends Skeleton",
        () => "Vegetables being hidden in Halloween candy, claims conspiracy theorist",
        () => "Study: 80%% of online arguments are 'two chatbots yelling'",
        () => "Kpop group excommunicated by Pope",
        () => "Missing child emerges from Mt. Ebott unharmed"
    });
    }

    /// <summary>
    /// Draws from 15 headlines, so the bounds are 0 and 14.
    /// </summary>
    public static void start_news_headlines_5(World w) {
        // Several entries end with a space inside the quotes. The string is posted as written, so
        // that trailing space goes into the ParameterisedString too.
        ShowRandomNews(w, new Func<string>[]{
        () => "Expect storms and freak weather more often says WHO ",
        () => "Cure for cancer could bankrupt pension funds warns WHO ",
        () => "WHO study shows world’s obesity epidemic increasing",
        () => "Global recession will boost obesity rates says WHO report",
        () => "Anti-aging drug not expected this century says WHO ",
        () => "Stem cell treatments for all 'a decade away' says WHO ",
        () => "WHO report shows happiness a key to longevity",
        () => "'Natural catastrophes posing ever-increasing threats' - WHO ",
        () => "WHO study shows global warming increasing catastrophes",
        () => "WHO expects increases in life expectancy for next 50 years",
        () => "Warmer oceans means more hurricanes says WHO report",
        () => "5 times as many people over 100 by 2030 says WHO study",
        () => "WHO shows terrorism risk is declining around the world",
        () => "WHO study says 'Million-death earthquake is possible'",
        () => "Coastal cities face rapid increase in flood risk warns WHO ",
    });
    }

    /// <summary>
    /// Draws from 14 headlines, bounds 0 and 13.
    /// </summary>
    public static void start_news_headlines_6(World w) {
        // Nothing here reads game state; w is only forwarded, so results differ between calls only
        // through the random index.
        ShowRandomNews(w, new Func<string>[]{
        () => "China trade deficit narrows",
        () => "New Malaria drug in testing",
        () => "Blockbuster FPS 'will not be controversial'",
        () => "Water shortages causing conflict",
        () => "Warcrimes trial launched in The Hague",
        () => "Minor gold rush near Istanbul",
        () => "Tropical storm Shakira 'less intense than expected'",
        () => "Utah man accidentally sues himself, claims harassment",
        () => "100 people dropped on island, all k-pop fans",
        () => "Very difficult video game is released, players claim it is 'too hard'",
        () => "Man and kid claim to have 'gone back in time'",
        () => "Panama Canal permanently blocked by a plastic bag",
        () => "Mariah Carey escapes cryo-stasis.",
        () => "Cat Memes Becoming Less Popular",
    });
    }

    /// <summary>
    /// Draws from 14 headlines, bounds 0 and 13.
    /// </summary>
    public static void start_news_headlines_7(World w) {
        // The array is built before ShowRandomNews runs, so every lambda object is created on each
        // call even though just one is invoked.
        ShowRandomNews(w, new Func<string>[]{
        () => "Historic space mission planned",
        () => "Latest zombie movie 'based on truth'",
        () => "Sanctions on Burma lifted",
        () => "New island found in Pacific",
        () => "Brazil investigating new aircraft carrier",
        () => "Hi tech camouflaged tank 'lost' by army",
        () => "Largest ever Paella made in Spain",
        () => "'Aliens not interested in Earth' says writer",
        () => "Vice City celebrates 'first full week' without car theft",
        () => "New superhero film will be 'grittier'",
        () => "Man books dental appointment at 2:30",
        () => "Large Lizard seen near Tokyo again",
        () => "AI solves CAPTCHA humans couldn't solve",
        () => "Frogs finally make it into space",
    });
    }

    /// <summary>
    /// Draws from 14 headlines, bounds 0 and 13.
    /// </summary>
    public static void start_news_headlines_8(World w) {
        // Priority is left at its default of 1, as in every method of this class, so these items
        // carry the same priority as all others posted from here.
        ShowRandomNews(w, new Func<string>[]{
        () => "Large Social Network IPO doesn't meet expectations",
        () => "Music legend marries film star",
        () => "Fracking legal in UK",
        () => "Harry Potter reboot 'considered'",
        () => "Doubts raised over War on Drugs",
        () => "'Earth not a planet', science body claims",
        () => "Spanish galleon found off Ecuadorian coast",
        () => "Space shuttle Atlantis to be sold at auction",
        () => "Gravel Wars continue, no end in sight",
        () => "Criminal Clown performs illegal musical",
        () => "Bring Your Cat to Workqwdbeul Day is celebratud",
        () => "'World's largest onion' revealed to be a leek",
        () => "Man uses banana to win poker game",
        () => "4-man mining team finds world's largest gold deposit",
    });
    }

    /// <summary>
    /// Draws from 14 headlines, bounds 0 and 13.
    /// </summary>
    public static void start_news_headlines_9(World w) {
        // The helper ties items posted from here to w.diseases[0], not to any disease chosen by
        // this method.
        ShowRandomNews(w, new Func<string>[]{
        () => "Greece may exit eurozone",
        () => "Giant whale sinks fishing boat",
        () => "Chaucer's work being digitally remastered",
        () => "Profit warning in US retail sector",
        () => "France considers banning employment",
        () => "Major earthquake in Siberia caused minor damage",
        () => "Leaning tower of Pisa 'leaning the wrong way'",
        () => "Man freed after 12 years stuck in hole",
        () => "Tech company building vaults 'in case of fallout'",
        () => "British Spy still missing after adventure in Amazon",
        () => "Terry Pratchett voted best author ever!",
        () => "Fidget Spinning declared war crime",
        () => "Child saves clown from sewer. Police can't believe It",
        () => "Millions go outside to watch solar eclipse on cellphones",
    });
    }

    /// <summary>
    /// Draws from 14 headlines, bounds 0 and 13.
    /// </summary>
    public static void start_news_headlines_10(World w) {
        // The comma after the final entry is legal in a C# array initialiser and adds no element,
        // so this list has 14 entries, not 15.
        ShowRandomNews(w, new Func<string>[]{
        () => "Strange space debris found",
        () => "Global protests against GM crops",
        () => "Falkland islands consider name change",
        () => "Most expensive movie ever 'cost too much'",
        () => "India Current Account surplus grows",
        () => "European union plans new 'federal' anthem",
        () => "Mankini not funny, says Kazakh professor",
        () => "Child reinvents wheel. Engineers baffled ",
        () => "'We love the company!' announce Company employees",
        () => "Spy makes impossible missions possible",
        () => "'Prince needs crown' says dentist",
        () => "Queen rejects Elsa as potential Royal Baby name",
        () => "Kim and Don livestream Fortnite from Singapore",
        () => "Politician buys condo in Greenland - claims 'victory'",
    });
    }

    /// <summary>
    /// Draws from 12 headlines, so the bounds are 0 and 11.
    /// </summary>
    public static void start_news_headlines_11(World w) {
        // w is passed straight through, so the caller must supply a world whose disease list is
        // non-empty, because ShowRandomNews reads index 0.
        ShowRandomNews(w, new Func<string>[]{
        () => "New round of nuclear tests considered",
        () => "Australia sacks the Queen",
        () => "Scotland 'should become part of France'",
        () => "Texas votes to ban guns",
        () => "Research on Birdflu not published",
        () => "British MP wins right to wear sword in parliament",
        () => "Dictator demands solar eclipse on birthday",
        () => "Excessive TV watching linked to brain cancer",
        () => "Freddy's Pizza Restaurant remains open despite 'minor setbacks'",
        () => "K-Pop concert surprisingly demonic",
        () => "Child tells President that 'injecting disinfectant is Not Good'",
        () => "Astronaut ejected from airlock on ISS. Crew claimed he acted 'sus'",
    });
    }

    /// <summary>
    /// Draws from 14 headlines, bounds 0 and 13.
    /// </summary>
    public static void start_news_headlines_12(World w) {
        // One entry begins with the escape sequence \", which puts a literal double quote
        // character at the start of that headline.
        ShowRandomNews(w, new Func<string>[]{
        () => "Rusty Rake declared a deadly weapon",
        () => "New 3D TV sets may 'enhance brain power'",
        () => "'Crazy Dave' convicted of Garden Centre robbery",
        () => "Expert warns invisible horse riding can cause hair loss",
        () => "Phone maker asks trendy singer to be CEO",
        () => "Police frame politician",
        () => "Script approved for 'Episode 7 - Taking the Mickey'",
        () => "Creeper executed for destruction of virtual property",
        () => "CIA backed boy band revealed to have 'diabolical' plans",
        () => "Former con artist opens law firm",
        () => "\"Space tourism becoming affordable\", says billionaire",
        () => "UK 'elect' lettuce as new leader",
        () => "Social media website reduces character count to 1",
        () => "Plans for new airport in Greenland under consideration",
    });
    }

    /// <summary>
    /// Draws from 11 headlines, so the bounds are 0 and 10.
    /// </summary>
    public static void start_news_headlines_13(World w) {
        // This is the smallest list in the class, so each entry gets the largest share of draws:
        // one index out of 11.
        ShowRandomNews(w, new Func<string>[]{
        () => "Man runs with scissors, twelve hospitalised",
        () => "Higgs Boson found behind sofa. Owner baffled",
        () => "Penguin spontaneously combusts in zoo",
        () => "Melting glaciers are 'major tourist opportunity'",
        () => "Politician makes polygraph machine explode",
        () => "Developer signs pledge to never add zombies into game",
        () => "President accused of miming inaugural address",
        () => "Major Chinese leadership shuffle",
        () => "Man with pet worm declared messiah",
        () => "Thousands attend AI-Generated music festival, find empty field",
        () => "Self-driving car waits 14 hours for geese to cross road",
    });
    }

    /// <summary>
    /// Draws from 21 headlines, bounds 0 and 20, which ties with the first method for the largest
    /// list.
    /// </summary>
    public static void start_news_headlines_14_cdc(World w) {
        // Two entries contain a doubled percent sign. Like the rest, they reach
        // ParameterisedString unchanged, so their final text depends on that type.
        ShowRandomNews(w, new Func<string>[]{
        () => "CDC: swine flu doesn't come from eating pork",
        () => "CDC pioneers new anti-malarial strategies",
        () => "CDC warns of drug resistant 'nightmare' bacteria",
        () => "CDC finds 'frequent' fecal contamination in pools",
        () => "CDC: Avoid exposure to Ricin - no antidote exists",
        () => "CDC preparedness funds hit by proposed 2014 budget",
        () => "CDC protocols 'halve dialysis bloodstream infections'",
        () => "CDC: suicide rates in middle-aged increased:1999-2010",
        () => "CDC: Save $521m a year - smoke-free subsidized housing",
        () => "CDC: West Nile virus disease cases surge in 2012",
        () => "NASA / CDC discuss benefits of space science research",
        () => "CDC: 20%% of teen births are repeat births in the US",
        () => "CDC releases 'Solve the Outbreak' education iPad app",
        () => "CDC: 1/5 adults in the US have some mental illness",
        () => "CDC: Female binge drinking 'under-recognized problem'",
        () => "CDC: don't recommend oral drug for Gonorrhea treatment",
        () => "CDC: 38%% of US adults don't walk >10mins per week",
        () => "CDC approves new diagnostic test for Dengue virus",
        () => "CDC: smartphone key for future disease surveillance",
        () => "CDC: 9/10 U.S. adults get too much sodium every day'",
        () => "CDC: zombie spoof increased emergency preparedness",
    });
    }

    /// <summary>
    /// Draws from 14 headlines, bounds 0 and 13.
    /// </summary>
    public static void start_news_headlines_15_dev(World w) {
        // Same shape as the other lists. The only logic is the array itself; selection and posting
        // all happen in ShowRandomNews.
        ShowRandomNews(w, new Func<string>[]{
        () => "AC-130 'safest place in event of zombie attack'",
        () => "Temple bans Running over incident with monkey",
        () => "Evidence 'shows that Julius Caesar played Outwitters'",
        () => "Teacher sacked for 'teaching Castle Raid' in history",
        () => "'Ridiculous' fisherman arrested on firearm charges",
        () => "FTL developer sued over 'permadeath' emotional trauma",
        () => "New console admits to 'always on' power requirement",
        () => "Machine-gun powered jetpack banned over safety concern",
        () => "Driver in hospital after 'Zombie Highway' incident",
        () => "Historian identifies 3 Ages of Wonders",
        () => "Egypt 'in danger of wasting a generation'",
        () => "Botoshel solves NAZG mystery",
        () => "Plague Inc. developer makes new game 'Rebel Inc.'",
        () => "Plague Inc. developer makes new game 'After Inc.'",
    });
    }

    /// <summary>
    /// Draws from 14 headlines, bounds 0 and 13.
    /// </summary>
    public static void start_news_headlines_16(World w) {
        // The last two entries differ only in their final word. They are separate indices, so each
        // is drawn on its own and either can appear.
        ShowRandomNews(w, new Func<string>[]{
        () => "Major intelligence leak stuns world",
        () => "Concern over East Asian financial distortions",
        () => "Democracy decides all humans 'are equal'",
        () => "Turkish protests 'could be turning point'",
        () => "Zynga 'looking to buy Clash of Clans'",
        () => "Australia and Japan in court over whaling",
        () => "Report says Japan 'must go nuclear'",
        () => "Japan avoids fiscal meltdown",
        () => "Senkaku islands sink - diplomats relieved",
        () => "Ecuador offer to rehouse Statue of Liberty",
        () => "Cyber attacks 'increasingly concerning'",
        () => "PRISM reveals interest in Plague Inc. players",
        () => "Reports suggest A 'Midwest Princess' is rising",
        () => "Reports suggest A 'Midwest Princess' has fallen",
    });
    }

    /// <summary>
    /// Draws from 14 headlines, bounds 0 and 13.
    /// </summary>
    public static void start_news_headlines_17(World w) {
        // Nothing records earlier picks, so repeated calls can post the same headline twice in a
        // row.
        ShowRandomNews(w, new Func<string>[]{
        () => "Missing woman 'entered police box with strange man'",
        () => "Gangnam Style rewritten as major Broadway musical",
        () => "Jogger smiles at camera, becomes popular",
        () => "Connection issues disrupt virtual reality wedding",
        () => "Mobile game developer trademarks the word 'The'",
        () => "Miami police establish hotline to find killer",
        () => "Footballer given anti-biotics after Suarez bite",
        () => "Goat demands royalties from game dev",
        () => "Gamers worldwide begin worshipping helix fossil",
        () => "Tensions in Ukraine reach critical levels",
        () => "Jack Bauer takes a nap",
        () => "Girl returns from valley of monuments inside out",
        () => "Pink Pony Club to open 24 Hours a day. Woman to 'keep on dancing'",
        () => "City freezes after turning off generator to save resources",
    });
    }

    /// <summary>
    /// Draws from 14 headlines, bounds 0 and 13.
    /// </summary>
    public static void start_news_headlines_18(World w) {
        // Entries are handed to ParameterisedString exactly as typed, symbol characters included;
        // none of them is formatted or checked here.
        ShowRandomNews(w, new Func<string>[]{
        () => "Klingon new official language of EU Parliament",
        () => "Adventurer 'faked' arrow to the knee trauma",
        () => "XmL_3rr0R~/?$-HELP.i.am.trapped.in.the.newsbar!.^",
        () => "PewDieism found to be fastest-growing religion",
        () => "Pop singer told to shake it off",
        () => "Research finds that teenagers go outside sometimes",
        () => "Italian plumber fined for killing turtles",
        () => "Hedgehog breaks land speed record",
        () => "Resignation of US President sees VP take charge",
        () => "Tiny robot lands on comet, confirms it is a comet",
        () => "Animals go on strike over dangerous road crossing",
        () => "Swedish Miner freed by Microsoft. Rides into sunset",
        () => "'Sorry, I'm an LLM and can't 'write a funny news headline for you.'",
        () => "Entire state of Florida braces for GTA VI release",
    });
    }

    /// <summary>
    /// Draws from 14 headlines, bounds 0 and 13.
    /// </summary>
    public static void start_news_headlines_19(World w) {
        // One entry is a verbatim string written with @. It has no backslashes or doubled quotes,
        // so it yields the same text as a regular literal would.
        ShowRandomNews(w, new Func<string>[]{
        () => "Politician claims that 'ignorance better than knowledge'",
        () => "Activision CEO's child spends $6bn on IAPs",
        () => "Charity warns against attaching balloons to pets",
        () => @"'Boaty McBoatface' sinks without trace",
        () => "Disrespectful funeral-goer 'forgot to press X'",
        () => "Online military base insurance scam investigated",
        () => "Stairs foil rolling robot escape",
        () => "Insurance firm aims to reclaim Millennium Falcon payout",
        () => "Dancing twig in pot is best-selling Christmas gift",
        () => "Olympics committee rejects new logo design from Nephelus",
        () => "Compromise voted 'most insulting word ever'",
        () => "Delivery man praised for walking 3,000 miles with package",
        () => "New poll shows 'The Wiggle' as top diplomatic gesture",
        () => "'Highly aggressive' squirrel shuts down Space Mountain",
    });
    }

    /// <summary>
    /// Draws from 12 headlines, bounds 0 and 11.
    /// </summary>
    public static void start_news_headlines_20(World w) {
        // A further list would follow the same shape: a public static method taking a World that
        // passes its own array of lambdas to ShowRandomNews.
        ShowRandomNews(w, new Func<string>[]{
        () => "Feline meme malware causes Catastrophic data breach",
        () => "First car in space gets speeding ticket",
        () => "Hot singles looking for love in your area",
        () => "Another government official gets fired",
        () => "Shoe factory burns down. No soles lost",
        () => "Aspiring thief enters theater. Steals spotlight",
        () => "'Porgs not cool' says Ewok",
        () => "Explosive headset makes PUBG 'fully realistic'",
        () => "Memes found to extend life expectancy by 25 years",
        () => "Slasher gives up after victim 'just keeps running around a table'",
        () => "Man wakes from coma, 'disappointed' at state of apartment",
        () => "'Dim the Sun' plan opposed by sunglasses lobby",
    });
    }


}
