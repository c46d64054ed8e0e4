/*
 * Translates English interface text into Russian for systems set to Russian, Ukrainian or
 * Belarusian, and leaves it unchanged for everyone else. Awake fills one static dictionary shared
 * by every instance and keyed by the exact English text. LocalizeString looks a string up and
 * falls back to the input, and LocalizeGameObject walks an object's hierarchy applying that lookup
 * to each Text. Lookups made before any Awake, or on other languages, return the text unchanged,
 * so Awake has to run before a tree is localized for translations to appear.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class localizationScript : MonoBehaviour
{
	/// <summary>
	/// Null until an Awake on a Russian-group system creates it; on other languages it is only
	/// emptied, never filled, so every lookup misses.
	/// </summary>
	private static Dictionary<string, string> localizationDict_;


	/// <summary>
	/// Awake compares against this value but never assigns it, so it stays English: on an English
	/// system Awake returns at once, and on any other it redoes its work each time it runs.
	/// </summary>
	static SystemLanguage currentLanguage = SystemLanguage.English;
	void Awake() {
	
		if (currentLanguage == Application.systemLanguage) {
			return;                 // если язык не поменялся - не обновляем словарь
		}

		// Emptying the old table first means that a language outside the Russian group leaves no
		// earlier translations behind.
		if (localizationDict_ != null) {
			localizationDict_.Clear();
		}

		// All three languages share the one Russian table; any other system language skips this
		// block, so text stays English.
		if (Application.systemLanguage == SystemLanguage.Russian || Application.systemLanguage == SystemLanguage.Ukrainian || Application.systemLanguage == SystemLanguage.Belarusian) {	// надо отображать русский текст
		
			// A fresh dictionary replaces the old one on every rebuild, so the Add calls below
			// start empty and meet no keys from a previous Awake.
			localizationDict_ = new Dictionary<string, string>();

			// Keys must match the on-screen English exactly, including line breaks, spacing and
			// punctuation, and Add throws on a repeated key, so every new entry needs a key not
			// already listed.
			localizationDict_.Add("Log in through:", "Вход через:");
			localizationDict_.Add("Log in through", "Вход через");
			localizationDict_.Add("Play as a guest", "Играть как гость");
			localizationDict_.Add("Play 1 on 1", "Играть 1 на 1");

			localizationDict_.Add("Single-player mode", "Одиночная игра");
			localizationDict_.Add("Player rankings", "Рейтинг игроков");

			localizationDict_.Add("Checking the Internet connection", "Проверка связи с интернетом...");
			// The trailing space is part of the key, so only text ending in that space is
			// translated.
			localizationDict_.Add("Connecting to ", "Соединение с ");
			localizationDict_.Add("Loading...", "Загрузка...");
			localizationDict_.Add("Connecting to server", "Соединение с сервером");

			localizationDict_.Add("Towers", "Башни");
			localizationDict_.Add("Cups", "Кубки");
			localizationDict_.Add("Name", "Имя");
			localizationDict_.Add("Wins", "Побед");
			localizationDict_.Add("Fails", "Поражений");
			
			// The translation adds line breaks of its own that the English lacks, so the Russian
			// layout can differ from the English one.
			localizationDict_.Add("In order to participate in the rating, login through your account:", "Чтобы учавствовать\nв рейтинге войдите\nчерез аккаунт:");
			localizationDict_.Add("Log in", "Войти");
			localizationDict_.Add("Log out", "Выйти");
			localizationDict_.Add("Fails:", "Поражений:");
			localizationDict_.Add("Max tower:", "Макс. башня:");
			localizationDict_.Add("Place:", "Место:");
			localizationDict_.Add("Cups:", "Кубков:");
			localizationDict_.Add("Show page to other users", "Показывать страницу другим пользователям");

			localizationDict_.Add("Exit", "Выход");
			localizationDict_.Add("Do you really want to exit?", "Вы правда хотите выйти ?");
			localizationDict_.Add("Yes", "Да");
			localizationDict_.Add("No", "Нет");

			localizationDict_.Add("Bonus game", "Бонусная игра");
			localizationDict_.Add("Press\nto turn", "Нажми\nчтобы\nкрутить");

			localizationDict_.Add("Store", "Магазин");
			localizationDict_.Add("Buy", "Купить");

			localizationDict_.Add("Try to construct\nthe highest\ntower", "Постарайся построить\nсамую высокую\nбашню");
			localizationDict_.Add("Pull one\nend of the stone\nto rotate it", "Потяни за один\nиз концов камня\nчтобы повернуть его");
			localizationDict_.Add("Move your finger\nacross the screen\nto move the stone", "Двигай пальцем\nпо экрану\nчтобы перемещать\nкамень");
			localizationDict_.Add("Press the arrow\nor shift the stone\nto any direction in order\nto select the next", "Нажми на стрелку\nили сдвинь в любую\nсторону камень, чтобы\nвыбрать следующий");
			
			localizationDict_.Add("Height", "Высота");
			localizationDict_.Add("Waiting for it to stop", "Ждём остановки...");
			localizationDict_.Add("Save the tower?", "Спасти башню?");
			
			localizationDict_.Add("Remove\nthe stone", "Убрать камень");
			localizationDict_.Add("Stones remaining:", "Камней осталось:");
			localizationDict_.Add("Cancel", "Отмена");
			
			localizationDict_.Add("Your tower\nrecord", "Твой рекорд\nбашни");

			localizationDict_.Add("Not enough\ncoins", "Недостаточно\nмонет");
			localizationDict_.Add("To the store", "В магазин");

			localizationDict_.Add("Instructions", "Инструкция");
			localizationDict_.Add("Here you can choose a bet\nat which you want to play", "Здесь можно выбрать ставку,\nпо которой ты хочешь играть");
			localizationDict_.Add("The game randomly selects your opponent based on this bet", "Игра случайным образом\nподберёт тебе соперника\nпо этой ставке");
			localizationDict_.Add("Players put stones\none by one,\neach player is given\n30 seconds\nto do so", "Игроки ставят камни\nпо очереди,\nкаждому даётся\n30 секунд");
			localizationDict_.Add("The player making a move is the one whose avatar is active", "Активна аватарка того игрока,\nкоторый делает ход");
			localizationDict_.Add("Move your finger across\nthe screen to move the stone", "Двигай пальцем по экрану\nчтобы перемещать камень");
			localizationDict_.Add("Pull one end of the stone\nto rotate it", "Потяни за один из концов камня\nчтобы повернуть его");
			localizationDict_.Add("If your opponent leaves the game\nor if after his move that\nthe tower falls,\nyou will be the winner!", "Если соперник покинет игру\nили после его хода башня\nупадет-то победа будет\nза тобой!");
			// The two leading spaces belong to the key; the same text without them is left
			// untranslated.
			localizationDict_.Add("  Our game now has a micro chat! You can now send messages to your opponent in 2 clicks!", "  В игре появился микро-чат!\nТеперь можно отправлять\nсообщения своему сопернику\nв 2 клика!");
			localizationDict_.Add("  To send a message to a player, press the button in the upper left corner of your screen, select a phrase and click it!", "  Чтобы отправить игроку\nсообщение, нажми кнопку\nв верхнем левом углу экрана,\nвыберите фразу и кликни её!");
			
			localizationDict_.Add("Bet", "Ставка");
			localizationDict_.Add("Prize:", "Приз:");
			localizationDict_.Add("Fee:", "Взнос:");
			localizationDict_.Add("Win:", "Победа:");
			localizationDict_.Add("Fail:", "Поражение:");
			
			localizationDict_.Add("Players Online:", "Игроков онлайн:");
			// This key uses a typographic apostrophe, so text typed with a straight apostrophe
			// won't match it.
			localizationDict_.Add("You don’t have enough coins", "У вас недостаточно монет");
			localizationDict_.Add("You can buy them\nfrom the store", "Вы можете купить\nих в магазине");

			localizationDict_.Add("Search for an opponent", "Поиск соперника...");
			localizationDict_.Add("Wins:", "Побед:");
			localizationDict_.Add("Defeats:", "Поражений:");
			localizationDict_.Add("Tower:", "Башня:");
			localizationDict_.Add("Something went wrong...\nPlease, try again", "Что-то пошло не так!\nПопробуйте ещё раз!");
			localizationDict_.Add("Something went wrong...\nCheck your Internet connection", "Что-то пошло не так...\nПроверьте подключение\nк интернету");
			localizationDict_.Add("Opponent disconnected", "Противник отсоединился");
			
			localizationDict_.Add("Hi", "Привет");
			localizationDict_.Add("Surrender!", "Сдавайся!");
			localizationDict_.Add("Master!", "Мастер!");
			localizationDict_.Add("Watch me do it!", "Смотри как надо!");
			localizationDict_.Add("Good game", "Хорошая игра");
			localizationDict_.Add("Oops!", "Упс...");
			localizationDict_.Add("ha ha!", "Хе хе!");
			localizationDict_.Add("Fall!", "Падай!");
			localizationDict_.Add("You're lucky!", "А тебе везет!");
			localizationDict_.Add("It’s over...", "Пронесло...");
			localizationDict_.Add("Oh nooo!..", "Эх..");
			localizationDict_.Add("To where?", "Куда выше-то?");

			localizationDict_.Add("Update", "Обновить");
			localizationDict_.Add("A new version for the app found", "Найдена новая версия приложения");

			localizationDict_.Add("Get bonus!", "Получить");
			localizationDict_.Add("Get coins for free!", "Получить бесплатно!");
			localizationDict_.Add("To get coins for free, please leave review.", "Чтобы получить\nмонеты бесплатно,\nоставьте отзыв");
			localizationDict_.Add("Later", "Позже");
			localizationDict_.Add("Review", "Отзыв");
		}

	}

	/// <summary>
	/// Example: "Yes" returns "Да" once the Russian table is built, while "Hello", or any string
	/// before Awake, comes back unchanged. No translated string is itself a key, so localizing the
	/// same text twice leaves it as it was after the first pass.
	/// </summary>
	public static string LocalizeString(string str) {
		if (localizationDict_ != null && localizationDict_.ContainsKey (str)) {
			return localizationDict_[str];
		}
		else {
			return str;
		}
	}

	/// <summary>
	/// Recursive depth-first walk: it translates this object's Text if it has content, then does
	/// the same for each child in sibling order, so passing a panel's root localizes the whole
	/// panel. A null object simply ends that branch.
	/// </summary>
	public static void LocalizeGameObject(GameObject gObject) {
		if (gObject == null) {
			return;
		}
	
		// Missing or empty text is skipped; the lookup would return it unchanged anyway.
		if (gObject.GetComponent<Text>() != null && gObject.GetComponent<Text>().text != null && gObject.GetComponent<Text>().text.Length > 0) {
			gObject.GetComponent<Text>().text = LocalizeString(gObject.GetComponent<Text>().text);
		}
	
		for (int i = 0; i < gObject.transform.childCount; i++) {
			LocalizeGameObject(gObject.transform.GetChild(i).gameObject);
		}
	}


}
