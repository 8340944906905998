local M = {}

M.player = {
    newbee = true,
    gold = 1000,
    shield = 1,
    stamina = 50,
    game_score = 0,
    game_board = {},
    richman = { name = "Cash King", icon = "icon_001", gold = 1234567 },
}

return M
