// Farm Hub's page script: the HUD plant button and panel, and the window, drawn from what the
// plug-in passes to window.__slfarmhub. Every action goes back to the plug-in as a console line
// "slmod|farmhub|..." (the grammar of PageCommand.Parse). The words are window.__slfarmhubWords,
// set before this script and read again at every draw.
(() => {
  "use strict";

  const Prefix = "slmod|farmhub|";
  const MaxDiags = 20;
  let diags = 0;

  const send = (...parts) => console.log(Prefix + parts.join("|"));

  // Our own errors go to the plug-in's log, a few at most.
  function diag(text) {
    if (diags++ < MaxDiags) send("diag", text);
  }

  function guard(name, fn) {
    return function (...args) {
      try {
        return fn.apply(this, args);
      } catch (error) {
        diag(name + ": " + (error && error.message ? error.message : error));
      }
    };
  }

  // One word of the page, its {0}, {1}… filled; an id missing from the words shows as itself.
  function w(id, ...args) {
    const words = window.__slfarmhubWords || {};
    const text = Object.prototype.hasOwnProperty.call(words, id) ? String(words[id]) : id;
    return text.replace(/\{(\d+)\}/g, (whole, index) => (index < args.length ? String(args[index]) : whole));
  }

  const cap = (text) => text.charAt(0).toUpperCase() + text.slice(1);

  // An element: props "on…" become guarded listeners, "class" the class name, the rest properties;
  // kids that are null, undefined, false or "" are left out.
  function h(tag, props, ...kids) {
    const node = document.createElement(tag);
    for (const [key, value] of Object.entries(props || {})) {
      if (key.startsWith("on")) node.addEventListener(key.slice(2), guard(tag + " " + key, value));
      else if (key === "class") node.className = value;
      else node[key] = value;
    }
    return add(node, kids);
  }

  function add(node, kids) {
    for (const kid of kids.flat(Infinity))
      if (kid != null && kid !== false && kid !== "") node.append(kid instanceof Node ? kid : String(kid));
    return node;
  }

  // Empties a node and fills it anew.
  function fill(node, ...kids) {
    node.textContent = "";
    return add(node, kids);
  }

  const btn = (label, onclick, cls) => h("button", { type: "button", class: cls || "", onclick }, label);
  const mini = (label, onclick, disabled) => h("button", { type: "button", class: "mini", disabled: !!disabled, onclick }, label);
  const note = (text) => h("p", { class: "note" }, text);
  const pair = (label, value) => h("div", { class: "pair" }, label, h("b", null, value));

  function check(label, checked, onchange) {
    const box = h("input", { type: "checkbox", checked: !!checked, onchange: () => onchange(box.checked) });
    return h("label", { class: "check" }, box, " " + label);
  }

  // A <select> of [value, label] pairs; a value it lacks is added so the choice still shows.
  function picker(options, value, onchange) {
    const select = h("select", { onchange: () => onchange(select.value) },
      options.map(([v, label]) => h("option", { value: String(v) }, label)));
    select.value = String(value);
    if (select.value !== String(value)) {
      select.append(h("option", { value: String(value) }, "#" + value));
      select.value = String(value);
    }
    return select;
  }

  // ------------------------------------------------------------------ state

  let view = null;
  let hud = { ready: false };
  let isLive = false;
  let keyName = "";
  let badgeCount = 0;
  let isOpen = false;
  let tab = "pots";
  // A draw held back while the player types or picks in the window.
  let isDrawPending = false;
  // The preset being edited (a copy), whether it differs from the saved one, and the ids known
  // when a new one was saved, to find the id the plug-in gave it.
  let draft = null;
  let isDirty = false;
  let idsBeforeNew = null;

  const lists = { kinds: [], crops: [], seeds: [], ferts: [] };
  const byId = { kinds: {}, crops: {}, seeds: {}, ferts: {} };

  function nameOf(list, id) {
    const item = byId[list][id];
    return item ? item.name : "#" + id;
  }

  const owned = (id) => (view && view.owned && view.owned[id]) || 0;

  // A seed's label for a pot of this capacity: its name, how many are owned, and a warning when
  // its crop is bigger than the pot.
  function seedLabel(seed, capacity) {
    const crop = byId.crops[seed.plant];
    return seed.name + " · " + w("owned", owned(seed.id))
      + (crop && capacity && crop.size > capacity ? " · " + w("tooBig") : "");
  }

  function roomName(area) {
    const room = view.rooms.find((r) => r.area === area);
    return (room && room.name) || w("otherRoom");
  }

  function useName(use) {
    if (use === "all") return w("useAll");
    if (use[0] === "f") return w("floor", use.slice(1));
    return roomName(Number(use.slice(1)));
  }

  // ------------------------------------------------------------------ elements

  const style = document.createElement("style");
  style.textContent = `
#slfh{font:13px/1.35 system-ui,sans-serif;color:#e8ecef}
#slfh [hidden]{display:none!important}
#slfh button,#slfh select,#slfh input{font:inherit;color:inherit;background:#2c343e;border:1px solid #56616e;border-radius:4px;padding:2px 7px;margin:1px 2px}
#slfh button:hover:not(:disabled){background:#3d4958}
#slfh button:disabled{opacity:.4}
#slfh .plantBtn{position:fixed;left:12px;top:42%;width:48px;height:48px;border-radius:50%;padding:0;background:#2f5e3a;border:2px solid #8fce7e;z-index:99990;cursor:pointer}
#slfh .plantBtn svg{width:30px;height:30px;display:block;margin:auto}
#slfh .badge{position:absolute;right:-5px;top:-5px;min-width:18px;padding:0 4px;border-radius:9px;background:#d23b3b;font-size:11px;font-weight:bold;line-height:18px}
#slfh .hud{position:fixed;left:70px;top:42%;width:230px;padding:6px 9px;border-radius:6px;background:rgba(18,22,28,.88);z-index:99990}
#slfh .win{position:fixed;left:50%;top:50%;transform:translate(-50%,-50%);width:min(880px,94vw);height:min(660px,90vh);display:flex;flex-direction:column;background:#1a1f26;border:1px solid #4a5563;border-radius:8px;box-shadow:0 8px 32px #000b;z-index:99991}
#slfh .head{display:flex;gap:4px;padding:6px 8px;border-bottom:1px solid #3a4452}
#slfh .head .close{margin-left:auto}
#slfh .tab.on{background:#4b6b3a;border-color:#8fce7e}
#slfh .body{flex:1;overflow:auto;padding:6px 14px 14px}
#slfh h3{margin:14px 0 4px;font-size:15px}
#slfh h4{margin:10px 0 3px;font-size:13px;color:#b3bfcc}
#slfh .row{display:flex;flex-wrap:wrap;align-items:center;gap:4px 8px;padding:4px 0}
#slfh .pot{border-top:1px solid #2e3640}
#slfh .grow{flex:1;min-width:260px}
#slfh .tag{display:inline-block;margin-right:3px;padding:0 5px;border-radius:3px;background:#394350;font-size:11px}
#slfh .tag.ripe{background:#4b6b3a}
#slfh .bad{background:#7c2b2b!important}
#slfh .pair{display:flex;justify-content:space-between;gap:8px}
#slfh .warn{color:#f2a44e}
#slfh .dim{opacity:.55}
#slfh .note,#slfh small{color:#9ba7b4;font-size:12px}
#slfh .note{margin:2px 0 6px}
#slfh .box{margin:6px 0;padding:4px 10px;border:1px solid #333d49;border-radius:6px}
#slfh .item{text-align:left}
#slfh .item.on{border-color:#8fce7e;background:#33452f}
#slfh .item small{display:block}
#slfh .chip{display:inline-block;margin:2px;padding:1px 4px;border-radius:4px;background:#29313b}
#slfh .mini{padding:0 5px}
#slfh .num{width:60px}
#slfh .check{display:block;margin:4px 0}
#slfh table{border-collapse:collapse}
#slfh td,#slfh th{padding:2px 6px;text-align:left;vertical-align:top}
#slfh th{color:#b3bfcc;font-weight:normal}`;

  const sprout = '<svg viewBox="0 0 24 24" fill="#9fe08a"><path d="M11 22v-8C6 14 3 11 3 6c5 0 8 2.5 8 6.5C11.5 8 14.5 5 21 5c0 6-3.5 9-8 9v8z"/></svg>';

  const badgeEl = h("span", { class: "badge", hidden: true });
  const plantBtn = h("button", { type: "button", class: "plantBtn", hidden: true, onclick: () => send("toggle") });
  plantBtn.innerHTML = sprout;
  plantBtn.append(badgeEl);
  const hudEl = h("div", { class: "hud", hidden: true });
  const headEl = h("div", { class: "head" });
  const bodyEl = h("div", { class: "body" });
  const winEl = h("div", { class: "win", hidden: true }, headEl, bodyEl);

  const rootEl = h("div", { id: "slfh" }, style, plantBtn, hudEl, winEl);
  const old = document.getElementById("slfh");
  if (old) old.remove();
  (document.body || document.documentElement).append(rootEl);

  const isTyping = (node) => !!node && (node.tagName === "TEXTAREA"
    || (node.tagName === "INPUT" && (node.type === "text" || node.type === "number")));

  // True while a redraw would take the player's input or open picker away.
  function isBusy() {
    const active = document.activeElement;
    return isOpen && winEl.contains(active) && (active.tagName === "SELECT" || isTyping(active));
  }

  rootEl.addEventListener("focusin", guard("focusin", (event) => {
    if (isTyping(event.target)) send("focus", 1);
  }));
  rootEl.addEventListener("focusout", guard("focusout", (event) => {
    if (isTyping(event.target)) send("focus", 0);
    if (isDrawPending) setTimeout(guard("redraw", () => { if (isDrawPending && !isBusy()) draw(); }), 0);
  }));

  // ------------------------------------------------------------------ HUD

  function drawHud() {
    plantBtn.hidden = !isLive;
    plantBtn.title = w("tip") + (keyName ? " (" + keyName + ")" : "");
    badgeEl.hidden = !badgeCount;
    badgeEl.textContent = String(badgeCount);
    hudEl.hidden = !isLive || !hud.ready;
    if (hudEl.hidden) return;

    const chores = hud.chores;
    const rows = [["tHarvest", chores.harvest], ["tWater", chores.water], ["tPests", chores.pests],
      ["tWeeds", chores.weeds], ["hClean", chores.clean]].filter(([, n]) => n > 0);
    const total = rows.reduce((sum, [, n]) => sum + n, 0);
    const stamina = total * hud.cost;
    const knowsStamina = total > 0 && hud.stamina >= 0;
    fill(hudEl,
      h("b", null, w("hNextTend"), " ", w("hChores", total)),
      total > 0 ? rows.map(([id, n]) => pair(w(id), n)) : h("div", { class: "dim" }, w("hIdle")),
      knowsStamina && h("div", null, w("hStamina", stamina, hud.stamina)),
      knowsStamina && stamina > hud.stamina && h("div", { class: "warn" }, w("hShort")),
      h("div", { class: hud.fromPresets ? "" : "dim" },
        h("h4", null, w("hThenHead")),
        pair(w("hReplant"), hud.replant),
        h("div", null, w("hThen", hud.plant, hud.fert))),
      hud.noSeed > 0 && h("div", { class: "warn" }, hud.noSeed === 1
        ? w("hNoSeedFor", hud.noSeedName) : w("hNoSeedMore", hud.noSeedName, hud.noSeed - 1)),
      check(w("fromPresets"), hud.fromPresets, (on) => send("frompresets", on ? 1 : 0)));
  }

  // ------------------------------------------------------------------ window

  const Tabs = [
    ["pots", "tabPots", potsTab],
    ["presets", "tabPresets", presetsTab],
    ["robots", "tabRobots", robotsTab],
    ["settings", "tabSettings", settingsTab],
  ];

  function draw() {
    isDrawPending = false;
    if (!view) return;
    const scrolled = bodyEl.scrollTop;
    fill(headEl,
      view.ready && Tabs.map(([id, word]) => btn(w(word), () => { tab = id; bodyEl.scrollTop = 0; draw(); },
        "tab" + (tab === id ? " on" : ""))),
      h("button", { type: "button", class: "close", title: w("escClose"), onclick: () => send("close") }, "✕"));
    fill(bodyEl, view.ready ? Tabs.find(([id]) => id === tab)[2]() : h("p", null, view.note));
    bodyEl.scrollTop = scrolled;
  }

  // Redraws now, or once the player leaves the input or picker they are in.
  function redraw() {
    if (isBusy()) isDrawPending = true;
    else draw();
  }

  // ------------------------------------------------------------------ pots

  function potsTab() {
    const counts = view.counts;
    const pots = view.pots;
    if (pots.length === 0) return note(w("empty"));

    const extra = [["stRipe", counts.ripe], ["rotSoon", counts.rot], ["pPests", counts.pests], ["pDry", counts.dry]]
      .filter(([, n]) => n > 0).map(([id, n]) => w(id) + " " + n);
    // Tend Garden walks to the pots no robot tends and nothing is queued for, as the HUD counts.
    const chores = pots.filter((pot) => pot.chore && !pot.pending && !pot.robot).length;
    const out = [
      h("p", null, [w("sumPots", counts.total), w("cEmpty", counts.empty), ...extra].join(" · ")),
      h("div", { class: "row" },
        btn(w("plantAll", counts.plant), () => send("plantall")),
        btn(w("fertAll", counts.fert), () => send("fertall")),
        btn(w("tendAll", chores), () => send("tendall")),
        h("small", { title: w("tendNote") }, w("tendNote"))),
    ];
    for (const floor of view.floors) {
      const onFloor = pots.filter((pot) => pot.floor === floor);
      if (onFloor.length === 0) continue;
      out.push(h("h3", null, w("floor", floor), floor === view.floor ? " · " + w("here") : ""));
      for (const area of [...new Set(onFloor.map((pot) => pot.area))]) {
        const inRoom = onFloor.filter((pot) => pot.area === area);
        out.push(h("h4", null, area ? roomName(area) : w("otherRoom"), " · ",
          inRoom.length === 1 ? w("onePot") : w("nPots", inRoom.length)));
        out.push(inRoom.map(potRow));
      }
    }
    return out;
  }

  function potRow(pot) {
    const kind = byId.kinds[pot.kind];
    const tags = [
      h("span", { class: "tag " + pot.state }, w("st" + cap(pot.state))),
      pot.problems.map((problem) => h("span", { class: "tag bad" }, w("p" + cap(problem)))),
      pot.rotSoon && h("span", { class: "tag bad" }, w("rotSoon")),
      pot.robot && h("span", { class: "tag" }, w("robot")),
      pot.pending && h("span", { class: "tag" }, w("queued")),
      kind && kind.power && !pot.powered && h("span", { class: "tag bad" }, w("unpowered")),
    ];

    const facts = [];
    if (pot.state === "growing") facts.push(w("grown") + " " + pot.progress + "%");
    if (pot.ripeIn != null) facts.push(w("toRipe", w("hours", pot.ripeIn)));
    if (pot.rotIn != null) facts.push(w("beforeRot", w("hours", pot.rotIn)));
    else if (pot.state === "ripe") facts.push(w("noRot"));
    if (pot.fert) facts.push(w("fertWord") + ": " + nameOf("ferts", pot.fert));
    if (pot.canPlant)
      facts.push(pot.next
        ? w("nextShort", nameOf("seeds", pot.next.seed), pot.next.count)
          + (pot.next.fert ? " + " + nameOf("ferts", pot.next.fert) : "")
        : w(pot.preset ? "nextNone" : "noPreset"));
    if (pot.nextFert !== undefined)
      facts.push(w("fertNext") + ": " + (pot.nextFert ? nameOf("ferts", pot.nextFert) : w("noFert")));

    const crop = pot.state !== "empty" && pot.plant ? " · " + nameOf("crops", pot.plant) : "";
    return h("div", { class: "row pot" },
      h("div", { class: "grow" },
        h("b", null, nameOf("kinds", pot.kind) + crop), " ", tags,
        h("div", { class: pot.rotSoon ? "warn" : "note" }, facts.join(" · "))),
      pot.canPlant && btn(w("plant"), () => send("plant", pot.id)),
      pot.nextFert !== undefined && btn(w("fertilize"), () => send("fert", pot.id)),
      pot.chore && btn(w("t" + cap(pot.chore)), () => send("tend", pot.id)),
      presetPicker(pot));
  }

  // The pot's own preset, or "" for the one its room, floor or the farm gives it.
  function presetPicker(pot) {
    const given = pot.from && pot.from !== "pot" ? " (" + presetName(pot.preset) + ")" : "";
    const select = picker([["", w("useDefault") + given], ...view.presets.map((p) => [p.id, p.name])],
      pot.from === "pot" ? pot.preset : "", (id) => send("assign", id, pot.id));
    select.disabled = !view.saved;
    select.title = !view.saved ? w("noSaveYet") : pot.from ? w("from" + cap(pot.from)) : w("noPreset");
    return select;
  }

  function presetName(id) {
    const preset = view.presets.find((p) => p.id === id);
    return preset ? preset.name : id;
  }

  // ------------------------------------------------------------------ presets

  const copy = (preset) => JSON.parse(JSON.stringify(preset));
  const blank = () => ({ id: "", name: "", seeds: {}, ferts: [], perCrop: [],
    skipUnsuitable: true, fertilize: true, autoReplant: false, uses: [] });

  // Follows the saved presets unless the draft has unsaved edits or is a new one.
  function syncDraft() {
    const presets = view.presets;
    if (idsBeforeNew) {
      const added = presets.find((p) => !idsBeforeNew.includes(p.id));
      if (added) {
        idsBeforeNew = null;
        draft = copy(added);
        isDirty = false;
      }
    }
    if (isDirty || (draft && draft.id === "")) return;
    const saved = draft && presets.find((p) => p.id === draft.id);
    draft = copy(saved || presets[0] || blank());
  }

  function markDirty() {
    isDirty = true;
    showUnsaved();
  }

  function showUnsaved() {
    const flag = bodyEl.querySelector(".unsaved");
    if (flag) flag.hidden = !isDirty;
  }

  function edited() {
    isDirty = true;
    draw();
  }

  function choose(preset) {
    draft = copy(preset);
    isDirty = false;
    idsBeforeNew = null;
    draw();
  }

  // Move up and remove buttons for entry i of an ordered list.
  const moves = (list, i) => [
    mini("↑", () => { list.splice(i - 1, 0, list.splice(i, 1)[0]); edited(); }, i === 0),
    mini("✕", () => { list.splice(i, 1); edited(); }),
  ];

  // An ordered list of fertilizer ids with a picker to add one.
  function fertOrder(list, addLabel) {
    return h("span", null,
      list.map((id, i) => h("span", { class: "chip" }, nameOf("ferts", id), moves(list, i))),
      picker([["", addLabel], ...lists.ferts.filter((f) => !list.includes(f.id))
        .map((f) => [f.id, f.name + " · " + w("owned", owned(f.id))])], "", (id) => { list.push(Number(id)); edited(); }));
  }

  function presetsTab() {
    syncDraft();
    return [
      h("h3", null, w("presetsHead")),
      h("div", { class: "row" },
        view.presets.map((preset) => h("button", { type: "button", class: "item" + (preset.id === draft.id ? " on" : ""),
          onclick: () => choose(preset) },
        h("b", null, preset.name), h("small", null, preset.uses.length ? preset.uses.map(useName).join(", ") : w("usedNowhere")))),
        btn("+ " + w("newPreset"), () => choose(blank()), draft.id === "" ? "item on" : "item")),
      editor(draft),
    ];
  }

  function editor(d) {
    const name = h("input", { type: "text", value: d.name, placeholder: w("newPreset"), maxLength: 40,
      oninput: () => { d.name = name.value; markDirty(); } });

    const capacities = [...new Set(lists.kinds.map((kind) => kind.cap))];
    const seeds = capacities.map((capacity) => {
      const steps = d.seeds[capacity] || (d.seeds[capacity] = []);
      const kinds = lists.kinds.filter((kind) => kind.cap === capacity).map((kind) => kind.name).join(", ");
      return h("div", { class: "box" },
        h("h4", null, w("tierCap", capacity), " ", h("small", null, kinds)),
        steps.map((step, i) => h("div", { class: "row" },
          h("span", { class: "grow" }, (i + 1) + ". " + nameOf("seeds", step.item) + " ",
            h("small", null, w("owned", owned(step.item)))),
          h("label", null, w("keep") + " ", h("input", { type: "number", class: "num", min: 0, max: 9999, value: step.keep,
            oninput: (event) => { step.keep = Math.min(9999, Math.max(0, Math.floor(Number(event.target.value)) || 0)); markDirty(); } })),
          moves(steps, i))),
        picker([["", w("addSeed")], ...lists.seeds.filter((s) => !steps.some((step) => step.item === s.id))
          .map((s) => [s.id, seedLabel(s, capacity)])], "", (id) => { steps.push({ item: Number(id), keep: 0 }); edited(); }));
    });

    const perCrop = h("table", null,
      h("tr", null, ["colCrop", "colOrder", "colOut"].map((id) => h("th", null, w(id))), h("th")),
      d.perCrop.map((row, i) => h("tr", null,
        h("td", null, nameOf("crops", row.plant)),
        h("td", null, fertOrder(row.order, w("addFert"))),
        h("td", null, picker([["preset", w("woPreset")], ["none", w("woNone")]], row.whenOut,
          (value) => { row.whenOut = value; markDirty(); })),
        h("td", null, mini("✕", () => { d.perCrop.splice(i, 1); edited(); })))));
    const addCrop = picker([["", w("addCrop")], ...lists.crops.filter((c) => !d.perCrop.some((row) => row.plant === c.id))
      .map((c) => [c.id, c.name])], "", (id) => { d.perCrop.push({ plant: Number(id), order: [], whenOut: "preset" }); edited(); });

    const flag = (key, word, noteWord) => [check(w(word), d[key], (on) => { d[key] = on; markDirty(); }), note(w(noteWord))];
    const use = (key, label) => check(label, d.uses.includes(key), (on) => {
      d.uses = d.uses.filter((u) => u !== key).concat(on ? [key] : []);
      markDirty();
    });

    const remove = d.id && btn(w("delete"), () => {
      if (!remove.dataset.sure) {
        remove.dataset.sure = "1";
        remove.textContent = w("confirm");
        return;
      }
      isDirty = false;
      send("deletepreset", d.id);
    });

    return h("div", { class: "box" },
      h("div", { class: "row" }, h("label", null, w("name") + " ", name),
        btn(w("save"), () => save(d)), remove, h("span", { class: "unsaved warn", hidden: !isDirty }, w("unsaved"))),
      h("h3", null, w("seedsBySize")), note(w("seedNote")), seeds,
      h("h3", null, w("ferts")), note(w("fertNote")),
      d.ferts.length === 0 && note(w("noFerts")), fertOrder(d.ferts, w("addFert")),
      h("h3", null, w("perCrop")), note(w("perCropNote")), d.perCrop.length > 0 && perCrop, addCrop,
      h("h3", null, w("willDo")),
      flag("skipUnsuitable", "skipUnsuitable", "skipNote"),
      flag("fertilize", "fertilizeOn", "fertilizeNote"),
      flag("autoReplant", "autoReplant", "autoNote"),
      h("h3", null, w("usedFor")), note(w("usedNote")),
      use("all", w("useAll")),
      view.floors.map((floor) => use("f" + floor, w("floor", floor))),
      view.rooms.map((room) => use("a" + room.area, (room.name || w("otherRoom")) + " · " + w("floor", room.floor))));
  }

  // The preset as PresetJson reads it, plus its uses; an empty id makes a new one.
  function save(d) {
    const seeds = {};
    for (const [capacity, steps] of Object.entries(d.seeds))
      if (steps.length > 0) seeds[capacity] = steps;
    const preset = { id: d.id, name: d.name.trim(), seeds, ferts: d.ferts, perCrop: d.perCrop,
      skipUnsuitable: d.skipUnsuitable, fertilize: d.fertilize, autoReplant: d.autoReplant, uses: d.uses };
    if (d.id === "") idsBeforeNew = view.presets.map((p) => p.id);
    isDirty = false;
    showUnsaved();
    send("savepreset", JSON.stringify(preset));
  }

  // ------------------------------------------------------------------ robots

  function robotsTab() {
    if (view.robots.length === 0) return note(w("noRobots"));
    return view.robots.map((robot) => h("div", { class: "box" },
      h("h4", null, robot.name || w("robot") + " " + robot.id, " ",
        h("small", null, [w("floor", robot.floor), w("battery", robot.battery), w(robot.on ? "working" : "robotOff")].join(" · "))),
      h("table", null,
        h("tr", null, ["colSize", "colSeed", "seed", "fertWord"].map((id) => h("th", null, w(id)))),
        robot.tiers.map((tier, i) => tierRow(robot, tier, i)))));
  }

  // A tier that follows its pot size shows "seeds by pot size" (0) whatever seed it holds now.
  function tierRow(robot, tier, index) {
    let seed = tier.follow ? 0 : tier.seed;
    let fert = tier.fert;
    const set = () => send("robottier", robot.id, index, seed, fert);
    const seedPicker = picker([[0, w("sizeSeeds")], ...lists.seeds.map((s) => [s.id, seedLabel(s, tier.cap)])], seed,
      (id) => { seed = Number(id); set(); });
    seedPicker.title = w("sizeSeedsNote");
    return h("tr", null,
      h("td", null, w("tierCap", tier.cap)),
      h("td", null, tier.seed ? nameOf("seeds", tier.seed) : w("noSeed")),
      h("td", null, seedPicker),
      h("td", null, picker([[0, w("noFert")], ...lists.ferts.map((f) => [f.id, f.name + " · " + w("owned", owned(f.id))])], fert,
        (id) => { fert = Number(id); set(); })));
  }

  // ------------------------------------------------------------------ settings

  function settingsTab() {
    const settings = view.settings;
    const hours = h("input", { type: "number", class: "num", min: 1, max: 96, step: 1, value: settings.rotWarn,
      onchange: () => {
        const value = Number(hours.value);
        if (Number.isInteger(value) && value >= 1 && value <= 96) send("rotwarn", value);
        else hours.value = settings.rotWarn;
      } });
    return [
      h("h3", null, w("warnHead")),
      h("label", null, w("rotWarn") + " ", hours, " " + w("hours", "").trim()),
      note(w("rotWarnNote")),
      check(w("keepStocked"), settings.robots, (on) => send("robots", on ? 1 : 0)),
      note(w("keepNote")),
      h("h3", null, w("hotkey")),
      h("p", null, settings.key ? w("keyOpen", settings.key) : w("keyNone")),
      h("h3", null, w("otherHead")),
      note(w("presetFile")),
    ];
  }

  // ------------------------------------------------------------------ the global

  window.__slfarmhub = {
    open: guard("open", (data) => {
      view = data;
      isOpen = true;
      winEl.hidden = false;
      draw();
    }),
    setData: guard("setData", (data) => {
      view = data;
      if (isOpen) redraw();
    }),
    close: guard("close", () => {
      // Blurring first lets a text input say focus|0 before it is hidden.
      if (winEl.contains(document.activeElement)) document.activeElement.blur();
      isOpen = false;
      isDrawPending = false;
      winEl.hidden = true;
    }),
    live: guard("live", (on, key) => {
      isLive = !!on;
      keyName = key || "";
      drawHud();
    }),
    catalog: guard("catalog", (data) => {
      for (const list of Object.keys(lists)) {
        lists[list] = data[list] || [];
        byId[list] = {};
        for (const item of lists[list]) byId[list][item.id] = item;
      }
      if (isOpen) redraw();
    }),
    hud: guard("hud", (data) => {
      hud = data;
      drawHud();
    }),
    badge: guard("badge", (count) => {
      badgeCount = Number(count) || 0;
      drawHud();
    }),
  };

  const priorOnError = window.onerror;
  window.onerror = function (message, source, line, column, error) {
    diag(message + (line ? " (line " + line + ")" : ""));
    return typeof priorOnError === "function" ? priorOnError.call(this, message, source, line, column, error) : false;
  };

  send("ready");
})();
